using UnityEngine;

/// <summary>
/// One parsed action: who and onWhom hold unit keys such as "p0"; action holds the action name.
/// </summary>
public class AttackVector 
{
    public string who;
    public string action;

    public string onWhom;

    public AttackVector (string pIndex, string act, string eIndex)
    {
        who = pIndex;
        action = act;
        onWhom = eIndex;
    }
}
