/*
 * Serializable data holder pairing a push notification id with app code, version and a platform
 * number.
 */
namespace Controllers.Commands
{
    using System;

    [Serializable]
    public class CreatePushNotifictionCommand
    {
        public CreatePushNotifictionCommand()
        {
        }

        public int AppCode { get; set; }

        public float AppVersion { get; set; }

        public int Platform { get; set; }

        public string PushNotifictionId { get; set; }
    }
}
