/*
 * Fakes a Bluetooth link inside the scene: Connect at once sends BlueToothDidConnect to the object
 * named BluetoothHandler, and Send echoes the message back to it as BlueToothDidRecieve about 0.1
 * seconds later. A throwaway Runner object hosts the delayed coroutine.
 */
using UnityEngine;
using System.Collections;

public class BluetoothNativeBinding
{
    public static void Init()
    {
    }
   
    public static void Connect()
    {
        GameObject go = GameObject.Find("BluetoothHandler");
        if (go != null)
        {
            go.SendMessage("BlueToothDidConnect", string.Empty, SendMessageOptions.DontRequireReceiver);
        }
    }
   
    public static void Send(string message)
    {
        GameObject go = GameObject.Find("BluetoothHandler");
        if (go != null)
        {
            GameObject runner = new GameObject("Runner");
            CoroutineRunner cr = runner.AddComponent<CoroutineRunner>();
            cr.StartCoroutine(LagSend(go, message, runner));
        }
    }

    private static IEnumerator LagSend(GameObject go, string message, GameObject runner)
    {
        yield return new WaitForSeconds(0.1f);

        go.SendMessage("BlueToothDidRecieve", message, SendMessageOptions.DontRequireReceiver);

        // Destroying the Runner after delivery stops one temporary object per Send from piling up.
        Object.Destroy(runner);
    }
}
