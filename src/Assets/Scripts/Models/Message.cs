/*
 * Chat or system message record: type, activity and argument, text and date, sender and recipient
 * ids, sender name, sprite and trophies, sender alliance, and a sale id.
 */
using System;

namespace PixelStarships
{
    public class Message
    {
        public int MessageId;
        public MessageType MessageType;
        public ActivityType ActivityType;
        public string ActivityArgument;
        public string MessageString;
        public DateTime MessageDate;
        public int UserId;
        public int ToUserId;
        public string UserName;
        public int UserSpriteId;
        public int Trophy;
        public int AllianceId;
        public string AllianceName;
        public int AllianceSpriteId;
        public int SaleId;
    }
}
