/*
 * Asset data that pairs coin counts with probability values in a serializable array.
 */
using System;
using UnityEngine;

public class CoinProbability : ScriptableObject
{
    [Serializable]
    public class Probability
    {
        public int coinNum;
        public float probability;
    }
    public Probability[] probabilities;
}
