/*
 * Converts integer level codes into DeviceStatusDTO severity and training levels through two
 * private lookup tables. Each public method checks whether its table holds the code and returns a
 * fixed default when it does not, so callers get no missing-key exception.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    public static class MapPrtLevel
    {
        /// <summary>
        /// Codes 4 and 5, marked transient and sleep, both become Error, so three codes share that
        /// result.
        /// </summary>
        private static readonly IDictionary<int,DeviceStatusDTO.SeverityLevel> MapPrtSeverityLevelToSeverity = new Dictionary<int, DeviceStatusDTO.SeverityLevel>
        {
            { 0, DeviceStatusDTO.SeverityLevel.Normal }, 
            { 1, DeviceStatusDTO.SeverityLevel.Warning }, 
            { 2, DeviceStatusDTO.SeverityLevel.Error }, 
            { 3, DeviceStatusDTO.SeverityLevel.Critical }, 
            // Transient 
            { 4, DeviceStatusDTO.SeverityLevel.Error }, 
            // Sleep 
            { 5, DeviceStatusDTO.SeverityLevel.Error }
        };

        public static DeviceStatusDTO.SeverityLevel ToSeverityLevel(int level)
        {
            if (!MapPrtSeverityLevelToSeverity.ContainsKey(level))
            {
                // Codes outside 0–5, such as 7 or -1, come back as Normal instead of throwing.
                return DeviceStatusDTO.SeverityLevel.Normal;
            }

            return MapPrtSeverityLevelToSeverity[level];
        }

        /// <summary>
        /// Codes 1 and 2 both give Untrained, so a training level cannot be mapped back to a single
        /// code.
        /// </summary>
        private static readonly IDictionary<int, DeviceStatusDTO.TrainingLevel> MapPrtTrainingLevelToTraining = new Dictionary<int, DeviceStatusDTO.TrainingLevel>
        {
            { 0, DeviceStatusDTO.TrainingLevel.Inactive }, 
            { 1, DeviceStatusDTO.TrainingLevel.Untrained }, 
            { 2, DeviceStatusDTO.TrainingLevel.Untrained }, 
            { 3, DeviceStatusDTO.TrainingLevel.Untrainable }, 
            { 4, DeviceStatusDTO.TrainingLevel.Trained }, 
            { 5, DeviceStatusDTO.TrainingLevel.FieldService }, 
            { 6, DeviceStatusDTO.TrainingLevel.Management }
        };

        public static DeviceStatusDTO.TrainingLevel ToTrainingLevel(int level)
        {
            if (!MapPrtTrainingLevelToTraining.ContainsKey(level))
            {
                // Any code outside 0–6, such as 9, comes back as Inactive, the same result as code
                // 0.
                return DeviceStatusDTO.TrainingLevel.Inactive;
            }

            return MapPrtTrainingLevelToTraining[level];
        }

    }
}
