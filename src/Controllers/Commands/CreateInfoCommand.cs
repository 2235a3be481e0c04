/*
 * Serializable data holder for one key and value string, tagged with the app code, app version,
 * and device and install identifiers; it has no logic.
 */
namespace Controllers.Commands
{
    using System;

    [Serializable]
    public class CreateInfoCommand
    {
        public CreateInfoCommand()
        {
        }

        public int AppCode { get; set; }

        public float AppVersion { get; set; }

        public string DeviceId { get; set; }

        public string AppGuid { get; set; }

        public string UnityGuid { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
