/*
 * Fetches battles from the battle service and turns their XML into Battle objects. GetBattle
 * stores one full battle in currentBattle via ParseBattle, which builds the nested users and ships
 * from child elements. DownloadBattles refills battleList with the user's battles. ScanBattle
 * posts through ShipManager and only logs errors. Every request carries the login's access token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace PixelStarships
{
    public class BattleManager : SingletonManager<BattleManager>
    {
        public static int replayId;
        public static Battle revengeBattle;

        public Battle currentBattle;
        public Ship attackingShip;
        public Ship defendingShip;
        public Stack battleStack = new Stack();
        public List<Battle> battleList = new List<Battle>();

        protected BattleManager()
        {
        }

        public void GetBattle(int battleId, SimpleManager.DownloadDelegate del)
        {
            StartCoroutine(GetBattle(Configuration.Instance.ServerUrl + "/BattleService/GetBattle?battleId=" + battleId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del));
        }

        private IEnumerator GetBattle(string url, SimpleManager.DownloadDelegate del)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false);
            }
            else
            {
                // The parse callback replaces currentBattle instead of adding to a list, so no
                // clearing is needed.
                ReadXML(url, del, w.text, "Battle", xml => currentBattle = ParseBattle(xml));
            }
        }

        /// <summary>
        /// Takes the first Battle element, whether the root itself or any descendant, and
        /// deserializes its own fields. It then fills the two users and two ships from their named
        /// children. First throws when there is no Battle element, and a missing child element
        /// throws on ToString.
        /// </summary>
        public Battle ParseBattle(string xml)
        {
            XElement element = XElement.Parse(xml).DescendantsAndSelf("Battle").First();
            Battle battle = PSObject.Deserialize<Battle>(element.ToString());
            battle.AttackingUser = PSObject.Deserialize<User>(element.Element("AttackingUser").ToString());
            battle.DefendingUser = PSObject.Deserialize<User>(element.Element("DefendingUser").ToString());
            battle.AttackingShip = ParseShip(element.Element("AttackingShip").ToString());
            battle.DefendingShip = ParseShip(element.Element("DefendingShip").ToString());
            return battle;
        }

        public Ship ParseShip(string xml)
        {
            // Rooms, characters and room actions are collected by element name from anywhere in
            // the ship XML and assigned after the base fields.
            Ship ship = PSObject.Deserialize<Ship>(xml);
            ship.Rooms = PSObject.DeserializeList<Room>(xml, "Room");
            ship.Characters = PSObject.DeserializeList<Character>(xml, "Character");
            ship.RoomActions = PSObject.DeserializeList<RoomAction>(xml, "RoomAction");
            return ship;
        }

        public void ScanBattle(int battleId)
        {
            WWWForm form = new WWWForm();
            form.AddField("battleId", battleId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            // Fire and forget: the callback only logs a non-null error.
            SingletonManager<ShipManager>.Instance.PostShipAction("/BattleService/ScanBattle", form, error =>
            {
                if (error != null)
                {
                    Debug.LogWarning("ScanBattle: " + error.Message);
                }
            });
        }

        public void DownloadBattles(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadBattles(Configuration.Instance.ServerUrl + "/BattleService/ListBattles?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadBattles(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Cleared because ParseBattles only appends.
                battleList.Clear();
                ReadXML(url, del, w.text, "Battles", ParseBattles, failAction);
            }
        }

        private void ParseBattles(string xml)
        {
            // Each "Battle" element becomes one entry. The nested users and ships that ParseBattle
            // builds are not set here.
            battleList.AddRange(PSObject.DeserializeList<Battle>(xml, "Battle"));
        }
    }
}
