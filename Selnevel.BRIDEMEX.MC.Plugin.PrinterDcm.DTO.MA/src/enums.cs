namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA
{
    /// <summary>
    /// Serialized by Newtonsoft.Json as the member's number unless a converter says otherwise, so
    /// reordering members changes stored values.
    /// </summary>
    public enum DevicePlatform
    {
        NADA_XPT,
        NCA,
        NEXUS,
        XPT_SFP,
        UNKNOWN,
        // The agent's DCM tasks (DcmSubTaskBase) name these platforms too.
        LBP,
        Advance,
        TranslatedNexus,
        // The address-book delivery (AbmAddressBookDeliveryTaskRunner) names devices without the ability V4.
        V4,
        // The address-book agent half (PrinterAbm.Agent): Generic70 never supports address books; CoreOS serves them on port 8000.
        Generic70,
        CoreOS
    }

    public enum DcmJobStatus
    {
        /// <summary>
        /// Member names are kept as spelled because they may be written out by name.
        /// </summary>
        Succeessed,
        Partitial,
        Fail
    }

    public enum SpSupport
    {
        Support,
        NotSupport,
        UNKNOWN
    }
}
