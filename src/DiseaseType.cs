/// <summary>
/// Disease kinds; None is declared first, so it is value 0.
/// </summary>
public enum DiseaseType
{
    None,
    Bacterial,
    Parasitic,
    Viral,
    Nutritional
}
