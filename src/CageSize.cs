/// <summary>
/// Four cage sizes, declared smallest first, so Small is the default.
/// </summary>
public enum CageSize
{
    Small,
    Medium,
    Large,
    ExtraLarge
}
