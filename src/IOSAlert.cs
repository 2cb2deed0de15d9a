/*
 * Dialog result codes, plus callback delegate types with no arguments or with a CEvent argument.
 */
using UnityEngine;

public enum IOSDialogResult 
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}

public delegate void EventHandlerFunction();
public delegate void DataEventHandlerFunction(CEvent e);
