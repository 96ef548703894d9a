/// <summary>
/// Diagnosis results; AllOk is declared first, so it is value 0.
/// </summary>
public enum DiagnosisType
{
    AllOk,
    Bacterial,
    Parasitic,
    Viral,
    Nutritional
}
