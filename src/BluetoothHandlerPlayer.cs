/*
 * Relays Bluetooth events, which arrive as string messages at the BlueToothDid methods, to
 * delegates that other code assigns, and skips any delegate left unassigned. Instance finds the
 * scene copy once and caches it.
 */
using UnityEngine;

public class BluetoothHandlerPlayer : MonoBehaviour
{
    private static BluetoothHandlerPlayer _instance;
   
    public static BluetoothHandlerPlayer Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(BluetoothHandlerPlayer)) as BluetoothHandlerPlayer;
            }
            return _instance;
        }
    }

   
    public void Awake()
    {
        // The fixed name lets senders that address this object by name reach it.
        name = "BluetoothHandler";
    }
   
   
    public void BlueToothDidRecieve (string message)
    {
        if(OnReceive != null)
        {
            OnReceive(message);
        }
    }
   
    public void BlueToothDidConnect (string message)
    {
        // The message is stored in the static field before OnConnect runs, so handlers can read
        // it.
        clientID = message;
        if(OnConnect != null)
        {
            OnConnect();
        }
    }
   
    public void BlueToothDidCancel (string message)
    {
        if(OnCancel != null)
        {
            OnCancel();
        }
    }
   
    public void BlueToothDidDisconnect (string message)
    {
        if(OnDisconnect != null)
        {
            OnDisconnect();
        }
    }
   
    public static string clientID;
    public System.Action<string> OnReceive;
    public System.Action OnConnect;
    public System.Action OnDisconnect;
    public System.Action OnCancel;
   
}
