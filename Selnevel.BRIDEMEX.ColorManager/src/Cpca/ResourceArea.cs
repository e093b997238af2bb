using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Resource;
using Selnevel.BRIDEMEX.ColorManager.Color.IccProfile;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
  internal class ResourceArea
  {
    private static Logger s_logger = LogManager.GetCurrentClassLogger();

    private ColorDeviceCpcaInfo CpcaInfo { get; set; }

    public ResourceArea(ColorDeviceCpcaInfo cpcaInfo)
    {
      this.CpcaInfo = cpcaInfo;
    }

    /// <summary>find profile list.</summary>
    public IEnumerable<IccProfileInfo> GetIccProfiles()
    {
      s_logger.Debug("enter");

      // Handles whose details cannot be read come back as null and are dropped, so the list holds
      // only complete entries with the Dwonloaded characteristic, sorted by name.
      var profiles = new Service(CpcaInfo)
          .ListObjectsInHandle(2023u, 1019)
          .Select(h => GetIccProfileInfo(h)).Where(p => p != null
            && p.Characteristics == IccProfileInfo.ResourceCharacteristics.Dwonloaded)
          .OrderBy(p => p.Name)
          .ToList()
          ;

      return profiles;
    }

    private static ushort[] RetrieveAttributes = new ushort[]{
        CpcaID.Attr00178_ResourceCharacteristic,
        CpcaID.Attr12502_IccProfileName,
        CpcaID.Attr12504_IccProfileVersionNumber,
        CpcaID.Attr00287_ResoruceGroupName,
        CpcaID.Attr12503_IccProfileManufacturerName,
        CpcaID.Attr12505_IccProfileClass,
        CpcaID.Attr12506_IccProfileColorSpaceOfData,
        CpcaID.Attr12507_IccProfileUse,
        CpcaID.Attr12508_IccProfileInnerFileName,
        CpcaID.Attr12511_IccProfileCopyright,
    };
    private IccProfileInfo GetIccProfileInfo(uint handle)
    {
      s_logger.Debug("enter");
      var request = new CpcaGet2();
      request.AddObjectHandle(handle);
      foreach (var id in RetrieveAttributes)
      {
        request.AddAttributeId(id);
      }
      var response = CpcaInfo.GetUdpResponse(request);
      // Status 1 and 33 are both accepted here, so a reply carrying only some attributes is still
      // parsed; the count check below decides completeness.
      if (response != null && (response.StatusCode == 1
          || response.StatusCode == 33))
      {
        var atts = response.ToDictionary(CpcaIdTypeMap.AttributeMap)[handle];
        CpcaAttribute att;
        int count = 0;
        var profile = new IccProfileInfo();
        profile.Handle = handle;

        if (atts.TryGetValue(CpcaID.Attr00178_ResourceCharacteristic, out att))
        {
          profile.Characteristics = (IccProfileInfo.ResourceCharacteristics)
              (att as CpcaAtt00178_ResourceCharacteristic).Value;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12502_IccProfileName, out att))
        {
          profile.Name = (att as CpcaAtt12502_IccProfileName).Text;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12504_IccProfileVersionNumber, out att))
        {
          var v = att as CpcaAtt12504_IccProfileVersionNumber;
          profile.Version = string.Format("{0}.{1}", v.MajorVersion, v.MinorVersion);
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr00287_ResoruceGroupName, out att))
        {
          profile.GroupName = (att as CpcaAtt00287_ResoruceGroupName).Text;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12503_IccProfileManufacturerName, out att))
        {
          profile.ManufacturerName = (att as CpcaAtt12503_IccProfileManufacturerName).Text;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12505_IccProfileClass, out att))
        {
          profile.Class = (IccProfileInfo.ProfileClass)(att as CpcaAtt12505_IccProfileClass).Value;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12506_IccProfileColorSpaceOfData, out att))
        {
          profile.ColorSpace = (IccProfileInfo.ProfileColorSpace)
              (att as CpcaAtt12506_IccProfileColorSpaceOfData).Value;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12507_IccProfileUse, out att))
        {
          profile.Use = (IccProfileInfo.ProfileUse)(att as CpcaAtt12507_IccProfileUse).Value;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12508_IccProfileInnerFileName, out att))
        {
          profile.InnerFileName = (att as CpcaAtt12508_IccProfileInnerFileName).Text;
          count++;
        }
        if (atts.TryGetValue(CpcaID.Attr12511_IccProfileCopyright, out att))
        {
          profile.Copyright = (att as CpcaAtt12511_IccProfileCopyright).Text;
          count++;
        }

        // A profile is returned only when every requested attribute came back; a partial answer
        // yields null, so callers never see half-filled entries.
        if (count == RetrieveAttributes.Length)
        {
          s_logger.Debug("profile: {0}({1})", profile.Name, profile.FileName);
          return profile;
        }
      }

      return null;
    }

    public CpcaID.StatusCode DeleteResource(IccProfileInfo profile)
    {
      return DeleteResource(profile.Handle);
    }
    public CpcaID.StatusCode DeleteResource(uint handle)
    {
      s_logger.Debug("enter");
      var service = new Service(CpcaInfo);

      // Any exception is logged and reported as StatusCode.NULL, and the service is disabled again
      // whether or not the delete succeeded.
      try
      {
        service.EnableService(2023u);
        return Delete(handle);
      }
      catch (Exception ex)
      {
        s_logger.Error(ex);
        return CpcaID.StatusCode.NULL;
      }
      finally
      {
        service.DisableService(2023u);
      }
    }

    private CpcaID.StatusCode Delete(uint resourceHandle)
    {
      s_logger.Debug("enter");
      var request = new CpcaDelete();
      request.ObjectHandle = resourceHandle;

      // A missing reply is also reported as StatusCode.NULL, the same value used for an exception.
      var response = CpcaInfo.GetUdpResponse(request, CpcaIdTypeMap.OperationMap);
      if (response == null)
      {
        return CpcaID.StatusCode.NULL;
      }

      return (CpcaID.StatusCode)response.StatusCode;
    }

    protected uint id_val_null_password;
    private const byte id_val_identify_by_handle = 2;
    private uint id_val_developer_user_color_file = 0xFFFF0006;
    private uint change_colorresource_password = 0xAFA32B56;

    public IccProfileInfo InstallResource(IccProfile profile, byte[] data,
        IccProfileInfo.ProfileUse use)
    {
      s_logger.Debug("enter");

      var service = new Service(CpcaInfo);
      service.EnableService(2023u);
      var endpoint = service.ReserveService(2023u);

      using (var client = CpcaPacket.BindByTcp(endpoint.Address, endpoint.Port))
      {
        uint handle = ResourceStart(client);
        // A zero handle means the start was refused; the reservation is released here because the
        // finally block below is not yet in effect.
        if (handle == 0) {
          s_logger.Debug("resource start error.");
          service.UnReserveService(endpoint);
          return null;
        }

        // The session must always be ended and the endpoint released, even when sending fails, or
        // the reservation stays held on the device.
        try
        {
          if (!SendData(data, client))
          {
            s_logger.Debug("sendData error.");
            return null;
          }
  
        }
        finally
        {
          ResourceEnd(client);
          client.Close();
          service.UnReserveService(endpoint);
          service.DisableService(2023u);
        }

        // Attributes are written only after the TCP session is closed and the service released; if
        // any write fails, the half-installed resource is deleted so no unnamed entry is left
        // behind.
        if (!SetResourceInfo(handle, profile, use))
        {
          s_logger.Debug("set resource info error.");
          DeleteResource(handle);
          return null;
        }

        s_logger.Debug("success");
        // Re-reads the resource so the caller gets the values the device actually stored.
        return GetIccProfileInfo(handle);
      }
    }

    private uint ResourceStart(System.Net.Sockets.TcpClient client)
    {
      var service = new Service(CpcaInfo);
      return service.ResourceStart(0, 1019,
          id_val_developer_user_color_file, change_colorresource_password, client);
    }

    private bool ResourceEnd(System.Net.Sockets.TcpClient client)
    {
      var service = new Service(CpcaInfo);
      return service.ResourceEnd(id_val_developer_user_color_file,
                    change_colorresource_password, client);
    }

    private bool SendData(byte[] data, System.Net.Sockets.TcpClient client)
    {
      var service = new Service(CpcaInfo);
      return service.SendFile(data, id_val_developer_user_color_file,
          change_colorresource_password, client);
    }

    private bool SetResourceInfo(uint handle, IccProfile profile, IccProfileInfo.ProfileUse use)
    {
      s_logger.Debug("enter: {0}({1})", profile.Name, use);
      var installed = GetIccProfileInfo(handle);
      // Attributes are written only onto a resource that reads back fully and is marked as
      // downloaded.
      if (installed == null || installed.Characteristics
          != IccProfileInfo.ResourceCharacteristics.Dwonloaded){
        return false;

      }

      // An empty version becomes 0.0; otherwise "2.1" gives major 2 and minor 1. A version with
      // fewer than two parts, or a part that is not a number, throws here.
      var version = (profile.Version == "")
        ? new uint[2]
        : profile.Version.Split(new char[] { '.' }).Select(n => uint.Parse(n)).ToArray();

      var attributes = new CpcaAttribute[] {
          new CpcaAtt00268_ResourceDefaultFlag() {Value = (uint)0x00000000},
          new CpcaAtt00180_ResourceTimeStamp() {DateTime = profile.D_TimeStamp},
          new CpcaAtt00287_ResoruceGroupName() {Code = 3,
              Text = profile.D_GroupName },
          new CpcaAtt12502_IccProfileName() {Code = 3,
              Text = profile.Name },
          new CpcaAtt12505_IccProfileClass() {Value = (byte)profile.D_Class},
          new CpcaAtt12506_IccProfileColorSpaceOfData() {Value = (byte)profile.D_ColorSpace},
          new CpcaAtt12504_IccProfileVersionNumber() {MajorVersion = version[0], MinorVersion = version[1]},
          new CpcaAtt12510_IccProfileCreatedTime() {DateTime = profile.D_CreatedTime},
          new CpcaAtt12507_IccProfileUse() {Value = (byte)use},
          new CpcaAtt12511_IccProfileCopyright() {Code = 3,
              Text = profile.D_Copyright},
          new CpcaAtt12508_IccProfileInnerFileName() {Code = 3,
              Text = profile.D_InnerFileName},
          new CpcaAtt12503_IccProfileManufacturerName() {Code = 3,
              Text = profile.D_Manufacturer},
      };

      // All() stops at the first failed write, so later attributes are not sent once one is
      // rejected.
      return attributes.All(att => SetAttribute(handle, att));
    }

    private bool SetAttribute(uint handle, CpcaAttribute attribute,
        bool allowImperfect = false)
    {
      s_logger.Debug("enter: {0}", attribute.AttributeId);
      CpcaSet2 request = new CpcaSet2();
      request.ObjectHandle = handle;
      request.Attribute = attribute;

      var response = CpcaInfo.GetUdpResponse(request);
      if (response == null)
      {
        s_logger.Error("no response.");
        return false;
      }

      // Status 33 counts as success only when the caller allows an imperfect result; every caller
      // here uses the default, so only status 1 passes.
      return response.StatusCode == 1
            || (allowImperfect && response.StatusCode == 33);
    }

    public byte[] AcquireResource(uint handle)
    {
      s_logger.Debug("enter");
      var service = new Service(CpcaInfo);
      service.EnableService(2023u);
      var endpoint = service.ReserveService(2023u);

      using (var client = CpcaPacket.BindByTcp(endpoint.Address, endpoint.Port))
      {
        // The connection, reservation and service are released even if reading throws.
        try
        {
          return AcquireData(handle, client);
        }
        finally
        {
          client.Close();
          service.UnReserveService(endpoint);
          service.DisableService(2023u);
        }

      }
    }

    private byte[] AcquireData(uint handle, System.Net.Sockets.TcpClient client)
    {
      s_logger.Debug("enter");
      var request = new CpcaAcquireResource() {ObjectHandle = handle};

      var packets = request.GetTcpResponse(CpcaIdTypeMap.OperationMap,
          client);

      // No reply, an empty reply, or a first packet with a status other than 1 gives an empty
      // array rather than null.
      if (packets == null || packets.Count() == 0 || packets.ElementAt(0).StatusCode
          != 1)
      {
        return new byte[] { };
      }

      var chunks = new List<byte[]>();
      foreach (var p in packets)
      {
        chunks.Add((p as CpcaAcquireResource).ResourceData);
      }

      // The packets' data are joined in arrival order; for chunks of 1024 and 300 bytes the result
      // is 1324 bytes, with the second copied at offset 1024.
      var data = new byte[chunks.Sum(d => d.Length)];
      int offset = 0;
      foreach (var chunk in chunks)
      {
        chunk.CopyTo(data, offset);
        offset += chunk.Length;
      }

      return data;
    }
  }
}
