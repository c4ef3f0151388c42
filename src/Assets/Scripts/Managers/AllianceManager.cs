using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AllianceManager : SingletonManager<AllianceManager>
    {
        public delegate void DownloadAllianceMembersDelegate(List<User> members);
        public delegate void DownloadAlliancesDelegate(List<Alliance> alliances);
        public delegate void LeaveAllianceDelegate();

        public AllianceManager.LeaveAllianceDelegate leaveAllianceDelegate;
        public Alliance playerAlliance;

        protected AllianceManager()
        {
        }

        public void SetMembership(int userId, string membership, SimpleManager.DownloadDelegate del = null)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public AllianceMembership MembershipStringToEnum(string membership)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void SearchAlliances(AllianceManager.DownloadAlliancesDelegate del, string searchText, int skip, int take)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void DownloadAllianceMembers(AllianceManager.DownloadAllianceMembersDelegate del, int allianceId, int skip, int take)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void LeaveAlliance(SimpleManager.DownloadDelegate del)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void ResetCurrentAlliance()
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void UpdateAlliance(int allianceId, string allianceName, string allianceDescription, string allianceCountryCode, int allianceSpriteId, int minTrophyRequired, bool requiresApproval)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void ApproveMember(int userId)
        {
            throw new System.NotImplementedException("[Alliance]");
        }

        public void DonateCharacter(int characterId)
        {
            WWWForm form = new WWWForm();
            form.AddField("characterId", characterId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            ShipManager.Instance.PostShipAction("/AllianceService/DonateCharacter", form, null);
        }
    }
}
