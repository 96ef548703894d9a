/// <summary>
/// Staff roles; Admin, value 0, is the default.
/// </summary>
public enum PersonnelType
{
    Admin,
    AdminSales,
    Diver,
    Ichthyologist,
    IchthyologistGeneticist,
    SimpleWorker,
    Electrician
}
