/// <summary>
/// One parsed action: an acting index, an action name and a target index, such as "p0".
/// </summary>
public class AttackVector 
{
    public string who;
    public string action;
    public string onWhom;

    public AttackVector(string who, string action, string onWhom)
    {
        this.who = who;
        this.action = action;
        this.onWhom = onWhom;
    }
}
