using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class ShipManager : SingletonManager<ShipManager>
    {
        public Ship playerShip;
        public List<ShipDesign> shipDesignList = new List<ShipDesign>();

        public delegate void DownloadShipDelegate(Ship ship, string url, string message, bool success, Action failAction = null);

        protected ShipManager()
        {
        }

        public ShipDesign GetShipDesignById(int shipDesignId)
        {
            foreach (var shipDesign in shipDesignList.ToArray())
            {
                if (shipDesign.ShipDesignId == shipDesignId)
                    return shipDesign;
            }
            return null;
        }

        public ShipDesign GetUpgradeShipDesignFromShipDesignId(int shipDesignId)
        {
            ShipDesign shipDesign = GetShipDesignById(shipDesignId);
            if (shipDesign == null)
                return null;
            foreach (var upgradeDesign in shipDesignList.ToArray())
            {
                if (upgradeDesign.RaceId == shipDesign.RaceId && upgradeDesign.ShipLevel == shipDesign.ShipLevel + 1)
                    return upgradeDesign;
            }
            return null;
        }

        public void ScanShip(int userId, SimpleManager.DownloadDelegate del)
        {
            throw new System.NotImplementedException("[Inspect]");
        }

        public void UpgradeShip(SimpleManager.DownloadDelegate del, int shipDesignId)
        {
            throw new System.NotImplementedException("[MainScene]");
        }

        public void RushShipUpgrade(Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[MainScene]");
        }

        public void DownloadShipDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadShipDesigns(Configuration.Instance.ServerUrl + "/ShipService/ListAllShipDesigns", del, failAction));
        }

        private IEnumerator DownloadShipDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (w.error != string.Empty)
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("ShipDesigns.txt", w.text);

                shipDesignList.Clear();
                ReadXML(url, del, w.text, "ShipDesigns", ParseShipDesigns, failAction);
            }
        }

        private void ParseShipDesigns(string xml)
        {
            shipDesignList.AddRange(PSObject.DeserializeList<ShipDesign>(xml, "ShipDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ShipDesignVersion", (float)SystemManager.Instance.settings.ShipDesignVersion);
            });
        }

        public void LoadShipDesigns(SimpleManager.DownloadDelegate del)
        {
            shipDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/ShipService/ListAllShipDesigns", del, LoadXML("ShipDesigns.txt"), "ShipDesigns", ParseShipDesigns);
        }

        public void DownloadShip(ShipManager.DownloadShipDelegate del, int userId, Action failAction = null)
        {
            StartCoroutine(DownloadShip(Configuration.Instance.ServerUrl + "/ShipService/GetShipByUserId?userId=" + userId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadShip(string url, ShipManager.DownloadShipDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (w.error != string.Empty)
            {
                del(null, w.url, w.error, false, failAction);
            }
            else
            {
                Ship ship = null;
                ReadXML(url, (completeUrl, message, success, fail) => del(success ? ship : null, completeUrl, message, success, fail), w.text, "Ship", xml => ship = PSObject.Deserialize<Ship>(xml), failAction);
            }
        }
    }
}
