/*
 * Takes a finished status subtask, deserializes its JSON result, picks a StatusMixer by the name
 * in that result, and merges the new status with the device's last stored one. It then stores the
 * merged status, publishes it to the observers, and finally calls the mixer's Update hook. The
 * static constructor subscribes the line observer once, before the first Hook call. Errors inside
 * the try are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node 
{
	public static class StatusHookerSubcontractor
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static NamedInstanceFactory<StatusMixer> s_mixerFactory = new NamedInstanceFactory<StatusMixer>(StatusMixer.StatusMixerPostfix);
        
        /// <summary>
        /// Shared by every Hook call, so each stored status reaches the subscribed line observer.
        /// </summary>
        private static readonly StatusUpdateObservable s_observable;

        static StatusHookerSubcontractor()
        {
            s_observable = new StatusUpdateObservable();
            s_observable.Subscribe(new StatusUpdateLineObserver());
        }

        public static void Hook(SubtaskInstanceDTO i_in) 
		{
            s_logger.Debug("Hook Status Subtask from {0}/{1}", i_in.AgentId, i_in.DeviceId);

            // A blank result stops here with a warning, so nothing is stored or published.
            if (string.IsNullOrWhiteSpace(i_in.Result))
            {
                s_logger.Warn("no result in status subtask result.");
                return;
            }

            try 
			{
                var statusDTO = JsonConvert.DeserializeObject<DeviceStatusDTO>(i_in.Result);
                // A JSON body of null deserializes to a null object and is treated like a missing
                // result.
                if (statusDTO == null)
                {
                    s_logger.Warn("null result in status subtask result.");
                    return;
                }
                s_logger.Debug("status mixer: {0}", statusDTO.Mixer);
                var mixer = s_mixerFactory.Create(statusDTO.Mixer);

                s_logger.Debug("get previous status of: '{0}'", i_in.DeviceId);
                // This is null when the device has no stored status yet; it is passed on as is to
                // the mixer, the storage branch and the observers.
                DeviceStatus prevStatus;
                using (var provider = new NodeProvider())
                {
                    prevStatus = provider.GetLastDeviceStatus(i_in.DeviceId);
                }

                var newStatus = mixer.Mix(i_in.DeviceId, statusDTO.StatusJson, statusDTO.ReceivedDate, prevStatus);
                s_logger.Debug("same as prev: {0}", newStatus.SameAsPrev);

                using (var provider = new NodeProvider())
                {
                    // An unchanged status overwrites a previous record marked SameAsPrev in place.
                    // Otherwise a new status row is added, so an unchanged run keeps one row and a
                    // change after it gets a row of its own.
                    if (prevStatus != null && prevStatus.SameAsPrev && newStatus.SameAsPrev)
                    {
                        provider.UpdateDeviceStatus(prevStatus.StatusId, newStatus);
                    }
                    else
                    {
                        provider.AddDeviceStatus(newStatus);
                    }

                    // The device record's current status is refreshed in both branches.
                    provider.UpdateStatusInDeviceBase(newStatus);
                }

                // Observers run only after the status is stored, so the summaries they build can
                // read it.
                s_observable.Update(new StatusUpdate(newStatus, prevStatus));
                mixer.Update(i_in.DeviceId, newStatus, prevStatus);
           }
            catch (JsonSerializationException ex)
			{
				s_logger.Error(ex, "could not deserialize to DeviceStatusDTO: {0}", i_in.Result);
            }
            catch (KeyNotFoundException)
            {
                // Any KeyNotFoundException from the steps above lands here and is logged as a
                // missing mixer.
                s_logger.Error("no mixer exist.");
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "unexpected exception thrown by injected mixer class.");
            }
        }
    }
}
