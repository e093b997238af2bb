namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCa属性规范(7.4.2 Table 7.4-1)
    /// ID:178(b2)
    /// Representation: 0-Local(localdevice,nopaircompability),
    ///             1-PairLocal(paircompability),2-Shared,3-Common,
    ///             4-LocalProfileAware(colormangementaware),
    ///             5-PairProfileAware(paircompabilityandcolormanagementaware)
    /// Local: Resource that doesn't have pair compatibility
    /// PairLocal: Resource that has pair compatibility(pair local)
    ///          if subunit is MediaAttributesManage,it refer to the reciprocal
    ///          created by an AttributeReader sub object in another MC;
    ///          if subunit is LogbookService,it refer to the reciprocal
    ///          created by an EventProvider in another MC;if subunit is
    ///          UpdateService ,return to reciprocal in another MC
    ///          if subunit is UpdateService, it refer to the reciprocal
    ///          created by an UpdateClient in another MC
    /// Shared: Resource that is shared among sub objects e.g.SizeProperty
    /// Common: Resource that only has one instance
    /// LocalProfileAware: Resource that is local and color managed
    /// PairLocalProfileAware: Resource that is pair local and color managed
    /// DEFAULT(if there is no request):Local(0x00)
    /// </summary>
    public class CpcaAtt00178_ResourceCharacteristic : CpcaAbsAttUnsignedByte {
        /// <summary>
        /// 0xB2 is 178 decimal, which matches the class name. The value sits in an unsigned byte,
        /// so codes 0 to 5 fit easily.
        /// </summary>
        public const ushort ID = 0xB2;
        /// <summary>
        /// This returns the same constant, so a lookup through ID and one through an instance
        /// always agree.
        /// </summary>
        public override ushort AttributeId {
            get { return ID; }
        }
    }
}
