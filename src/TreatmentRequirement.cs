/// <summary>
/// One item need: kind, amount, and whether treatment uses it up.
/// </summary>
public class TreatmentRequirement
{
    public ItemKind kind;
    public int amount;
    public bool consumable;
}
