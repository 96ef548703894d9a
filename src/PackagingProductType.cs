/// <summary>
/// None comes first so that it is the default: a pack's product is not chosen yet.
/// </summary>
public enum PackagingProductType
{
    None,
    Whole,
    Fillets,
    Canned,
    Whole_NoPackaging
}
