namespace Selnevel.BRIDEMEX.MC.DTO.DeliveryMA
{
    /// <summary>
    /// What a delivery carries; the CDS service handles firmware deliveries only.
    /// </summary>
    public enum DeliveryKind
    {
        firm,
    }
}
