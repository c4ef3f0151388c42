using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
	// This class represents the Alliance UI
	public class AllianceMenuPanel : MenuPanel
	{
		// These variables make the class singleton
		private static GameObject singletonObject;
		/// <summary>
		/// Shared by all instances. In ShowMenu a null alliance means the player has none and the
		/// join panel is shown.
		/// </summary>
		public static Alliance alliance;
		/// <summary>
		/// The member whose options panel is open. The promote, demote, kick and approve handlers
		/// all act on it.
		/// </summary>
		public static User selectedMember;
		
		// These variables store alliance members
		private List<User> allianceMembers = new List<User>();
		
		// These variables store UI references
		public GameObject allianceMenuJoinPanel;
		public GameObject allianceMenuLoadingPanel;
		public GameObject allianceMenuMainPanel;
		
		public GameObject allianceMenuInfoPanel;
		public GameObject allianceMenuInfoLogoIcon;
		
		public GameObject allianceMenuEditPanel;
		public GameObject allianceMenuMembersOptionsPanel;
		
		public Text allianceMenuSearchTitleText;
		public GameObject allianceMenuSearchTextField;
		
		public GameObject allianceMenuSearchResultsList;
		
		public GameObject allianceMenuInfoStationButton;
		public GameObject allianceMenuInfoLeaveButton;
		public GameObject allianceMenuInfoEditButton;
		
		public Text allianceMenuInfoNameText;
		public Text allianceMenuInfoRankingText;
		public Text allianceMenuInfoTrophyText;
		public Text allianceMenuInfoMinTrophyText;
		public Text allianceMenuInfoTotalMembersText;
		public Text allianceMenuInfoDescriptionText;
		
		public GameObject allianceMenuMembersList;
		
		public Text allianceMenuEditPanelNameTitleText;
		public Text allianceMenuEditPanelNameText;
		
		public Text allianceMenuEditPanelBadgeTitleText;
		public GameObject allianceMenuEditPanelBadgeIcon;
		public GameObject allianceMenuEditPanelBadgeButton;
		public Text allianceMenuEditPanelBadgeButtonText;
		
		public Text allianceMenuEditPanelMinTrophyTitleText;
		public GameObject allianceMenuEditPanelMinTrophyTextField;
		
		public Text allianceMenuEditPanelAllianceTypeTitleText;
		public GameObject allianceMenuEditPanelAllianceTypeButton;
		public Text allianceMenuEditPanelAllianceTypeButtonText;
		
		public Text allianceMenuEditPanelLocationTitleText;
		public Text allianceMenuEditPanelLocationText;
		public GameObject allianceMenuEditPanelLocationButton;
		public Text allianceMenuEditPanelLocationButtonText;
		
		public Text allianceMenuEditPanelDescriptionTitleText;
		public Text allianceMenuEditPanelDescriptionPlaceholderText;
		public GameObject allianceMenuEditPanelDescriptionTextField;
		public GameObject allianceMenuEditPanelCancelButton;
		public Text allianceMenuEditPanelCancelButtonText;
		public GameObject allianceMenuEditPanelUpdateButton;
		public Text allianceMenuEditPanelUpdateButtonText;
		
		public GameObject allianceMenuMembersApproveButton;
		public GameObject allianceMenuMembersPromoteButton;
		public GameObject allianceMenuMembersDemoteButton;
		public GameObject allianceMenuMembersKickButton;
		public GameObject allianceMenuMembersFounderButton;
		
		public GameObject allianceMemberPrefab;
		public GameObject allianceSearchResultPrefab;
		
		// These variables store indicators
		private bool editAllianceIsPrivate;
		
		// Reference to the Council room
		private RoomEntity allianceRoomEntity;
		
		protected override void Awake()
		{
			// Only the first instance registers itself and initialises. A later copy skips
			// base.Awake and destroys itself in ShowMenu.
			if (singletonObject == null)
			{
				// Set this class to the singleton instance
				singletonObject = gameObject;
				
				// Run code in parent function
				base.Awake();
				
				// Change menu title
				titleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance");
				
				// Set button and image sprites using the SharedManager
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuLoadingPanel, "roomSelectionBG", true);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuInfoPanel, "pveMissionDialog", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuSearchTextField, "OptionLoginBox", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelDescriptionTextField, "OptionLoginBox", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelMinTrophyTextField, "OptionLoginBox", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelBadgeButton, "buttonGreen", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelLocationButton, "buttonGreen", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelCancelButton, "buttonGreen", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelUpdateButton, "buttonGreen", false, Image.Type.Sliced);
				Singleton<SharedManager>.Instance.SetSpriteKey(allianceMenuEditPanelAllianceTypeButton, "MainMissonBox", false, Image.Type.Sliced);
				
				// Change UI text
				allianceMenuSearchTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Search") + ":";
				
				allianceMenuEditPanelNameTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Name") + ":";
				
				allianceMenuEditPanelBadgeTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Badge") + ":";
				// The button's own text is used as the lookup key, so this must run once only. A
				// second run would look up the already translated text.
				allianceMenuEditPanelBadgeButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelBadgeButtonText.text);
				
				allianceMenuEditPanelMinTrophyTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Min Trophy") + ":";
				
				allianceMenuEditPanelLocationTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Location") + ":";
				allianceMenuEditPanelLocationButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelLocationButtonText.text);
				
				allianceMenuEditPanelDescriptionPlaceholderText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelDescriptionPlaceholderText.text);
				
				allianceMenuEditPanelDescriptionTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Description") + ":";
				allianceMenuEditPanelCancelButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelCancelButtonText.text);
				allianceMenuEditPanelUpdateButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelUpdateButtonText.text);
				allianceMenuEditPanelLocationText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMenuEditPanelLocationText.text);
			}
		}
		
		/// <summary>
		/// Every instance that reaches Start subscribes, so each must unsubscribe in OnDestroy, or
		/// the manager keeps calling a destroyed panel.
		/// </summary>
		private void Start()
		{
			// Subscribe to the UserLeftAlliance function on the AllianceManager
			SingletonManager<AllianceManager>.Instance.leaveAllianceDelegate += UserLeftAlliance;
		}
		
		private void OnDestroy()
		{
			// Unsubscribe to the UserLeftAlliance function on the AllianceManager
			SingletonManager<AllianceManager>.Instance.leaveAllianceDelegate -= UserLeftAlliance;
		}
		
		// This function shows the menu
		public override void ShowMenu()
		{
			// Only the registered instance may show. Any other copy removes itself.
			if (singletonObject == gameObject)
			{
				// Execute animation and code in parent function
				base.ShowMenu();
				
				// Activate loading panel
				allianceMenuLoadingPanel.SetActive(true);
				allianceMenuEditPanel.SetActive(false);
				
				// Get the reference to the Council room
				foreach (RoomEntity roomEntity in gameManager.playerShipEntity.roomEntities.ToArray())
				{
					// Rooms without a room are skipped and the first Council room is kept. If none
					// is found, the value from an earlier opening stays.
					if (roomEntity.room != null)
					{
						if (roomEntity.room.RoomDesign.RoomType == RoomType.Council)
						{
							allianceRoomEntity = roomEntity;
							
							break;
						}
					}
				}
				
				// With no alliance, the join panel lists the first 25 alliances for an empty
				// search.
				if (alliance == null)
				{
					// Show Join / Create Panel
					allianceMenuJoinPanel.SetActive(true);
					allianceMenuMainPanel.SetActive(false);
					allianceMenuInfoPanel.SetActive(false);
					
					// Create a delegate function for when searching Alliances are completed
					AllianceManager.DownloadAlliancesDelegate downloadAlliancesDelegate = UpdateSearchResults;
					
					// Execute search alliances function
					SingletonManager<AllianceManager>.Instance.SearchAlliances(downloadAlliancesDelegate, string.Empty, 0, 25);
				}
				else
				{
					// Show Main Panel
					allianceMenuJoinPanel.SetActive(false);
					allianceMenuMainPanel.SetActive(true);
					allianceMenuInfoPanel.SetActive(true);
					// The info panel stays invisible while up to 100 members download from offset
					// 0. UpdateAllianceMenu makes it opaque again.
					allianceMenuInfoPanel.GetComponent<CanvasGroup>().alpha = 0;
					
					// Update Alliance Info Panel
					UpdateAllianceInfo();
					
					// Create a delegate function for when searching Alliance Members are completed
					AllianceManager.DownloadAllianceMembersDelegate downloadAllianceMembersDelegate = UpdateAllianceMenu;
					
					// Execute search alliances function
					SingletonManager<AllianceManager>.Instance.DownloadAllianceMembers(downloadAllianceMembersDelegate, alliance.AllianceId, 0, 100);
				}
			}
			else
			{
				// Destroy self
				Destroy(gameObject);
			}
		}
		
		// This function runs when the search button is clicked
		public void SearchAlliances()
		{
			// Destroy previous search result game objects
			Singleton<SharedManager>.Instance.DestroyAllChildObjects(allianceMenuSearchResultsList.transform);
			
			// Activate the loading panel
			allianceMenuLoadingPanel.SetActive(true);
			
			// Create a delegate function for when searching Alliances are completed
			AllianceManager.DownloadAlliancesDelegate downloadAlliancesDelegate = UpdateSearchResults;
			
			// Execute search alliances function
			SingletonManager<AllianceManager>.Instance.SearchAlliances(downloadAlliancesDelegate, allianceMenuSearchTextField.GetComponent<InputField>().text, 0, 25);
		}
		
		// This function updates the alliances search result list
		public void UpdateSearchResults(List<Alliance> returnedAlliances)
		{
			// Destroy all child objects
			Singleton<SharedManager>.Instance.DestroyAllChildObjects(allianceMenuSearchResultsList.transform);
			
			// Loops over a copy of the returned list.
			foreach (Alliance returnedAlliance in returnedAlliances.ToArray())
			{
				// Instantiate prefab
				GameObject newEntry = Instantiate(allianceSearchResultPrefab, allianceMenuSearchResultsList.transform);
				// This forces unit scale and the parent's local origin, so every row starts the
				// same whatever the prefab holds.
				newEntry.transform.localScale = Vector3.one;
				newEntry.transform.localPosition = Vector3.zero;
				
				// Edit display elements
				AllianceMenuSearchResultsSelection newEntrySR = newEntry.GetComponent<AllianceMenuSearchResultsSelection>();
				
				newEntrySR.allianceNameText.text = returnedAlliance.AllianceName;
				// GetSpriteById returns null for an unknown sprite id, and that null is passed on
				// as is.
				Singleton<SharedManager>.Instance.SetImageWithUnitySprite(newEntrySR.allianceIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteById(returnedAlliance.AllianceSpriteId), true);
				// The member cap is shown as a fixed 100, e.g. "12/100".
				newEntrySR.membersText.text = returnedAlliance.NumberOfMembers + "/" + 100;
				newEntrySR.trophyText.text = returnedAlliance.Trophy.ToString();
				
				// Store results in the game object
				newEntrySR.alliance = returnedAlliance;
			}
			
			// Disable the loading panel when all search results are displayed
			allianceMenuLoadingPanel.SetActive(false);
		}
		
		// This function updates the alliance menu info panel
		public void UpdateAllianceMenu(List<User> returnedMembers)
		{
			// Hide info panel
			allianceMenuInfoPanel.SetActive(false);
			
			// Show alliance info
			UpdateAllianceInfo();
			
			// Store alliance members
			allianceMembers = returnedMembers;
			
			// Create UI rows for each member
			int index = 1;
			
			// Rows are numbered from 1 in the order the server returned them.
			foreach (User member in allianceMembers.ToArray())
			{
				// Instantiate prefab
				GameObject newEntry = Instantiate(allianceMemberPrefab, allianceMenuMembersList.transform);
				newEntry.transform.localScale = Vector3.one;
				newEntry.transform.localPosition = Vector3.zero;
				
				// Edit display elements
				AllianceMenuMembersSelection newEntrySR = newEntry.GetComponent<AllianceMenuMembersSelection>();
				
				newEntrySR.indexText.text = index.ToString();
				newEntrySR.playerNameText.text = member.Name;
				// The enum name is used as the localisation key.
				newEntrySR.playerRoleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(member.AllianceMembership.ToString());
				Singleton<SharedManager>.Instance.SetImageWithUnitySprite(newEntrySR.playerLogoIcon.GetComponent<Image>(), member.IconSprite, true);
				newEntrySR.crewDonatedText.text = member.CrewDonated.ToString();
				newEntrySR.crewReceivedText.text = member.CrewReceived.ToString();
				newEntrySR.trophyText.text = member.Trophy.ToString();
				
				// Store User info
				newEntrySR.user = member;
				
				// Settings button permissions
				if (SingletonManager<UserManager>.Instance.user.AllianceMembership > AllianceMembership.Applicant && member.Id != SingletonManager<UserManager>.Instance.user.Id && SingletonManager<UserManager>.Instance.user.AllianceMembership > member.AllianceMembership)
				{
					// The settings button is enabled only when the viewer ranks above Applicant,
					// is not this member, and strictly outranks them, so equal ranks get none.
					// Rows are only ever enabled here.
					newEntrySR.settingsButton.GetComponent<CanvasGroup>().alpha = 1;
					newEntrySR.settingsButton.GetComponent<CanvasGroup>().interactable = true;
					newEntrySR.GetComponent<Button>().interactable = true;
				}
				
				// Index counter
				index++;
			}
			
			// Show the main panel
			allianceMenuInfoPanel.SetActive(true);
			// The loading panel is hidden and the info panel made opaque only after all rows
			// exist.
			allianceMenuLoadingPanel.SetActive(false);
			allianceMenuInfoPanel.GetComponent<CanvasGroup>().alpha = 1;
		}
		
		// This function leaves the alliance
		public void LeaveAlliance()
		{
			// Create temp action
			Action tempAction = delegate
			{
				// Proceed with leaving the alliance
				ConfirmLeaveAlliance();
			};
			
			// Create localized strings
			string localizedString = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(SingletonManager<AllianceManager>.Instance.playerAlliance.NumberOfMembers != 1 ? "Are you sure you want to leave your Alliance?" : "You are the last member in this alliance. The alliance will disband after you leave.");
			
			// Show Options Panel
			uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance"), localizedString, tempAction, 3f);
		}
		
		// This function runs when the user is successfully removed from the Alliance
		public void UserLeftAlliance()
		{
			// Update the room notification icons
			if (allianceRoomEntity != null)
			{
				// The Council room may not exist, so it is checked for null first.
				allianceRoomEntity.CheckNotifications();
			}
		}
		
		// This function leaves the alliance after the user has confirmed the operation
		public void ConfirmLeaveAlliance()
		{
			// Open wait panel
			uiManager.ShowWaitPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please wait..."));
			
			// Create a delegate for when leaving alliance is complete
			SimpleManager.DownloadDelegate downloadDelegate = LeaveAllianceSuccessful;
			
			// Execute leave alliance function
			SingletonManager<AllianceManager>.Instance.LeaveAlliance(downloadDelegate);
		}
		
		// This function runs when a player leaves an alliance successfully
		public void LeaveAllianceSuccessful(string url, string message, bool success, Action failAction = null)
		{
			// Close wait panel
			uiManager.CloseWaitPanel();
			
			// The alliance is reset before the notification check, so that check runs against the
			// cleared alliance state.
			if (success)
			{
				// Reset current alliance in the alliance manager
				SingletonManager<AllianceManager>.Instance.ResetCurrentAlliance();
				
				// Update the notification icons on the Council room
				allianceRoomEntity.CheckNotifications();
				
				// Close the menu after the user left the alliance
				CloseMenu();
			}
			else
			{
				// Show an error
				uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, true);
			}
		}
		
		// This function runs after the user successfully joined an Alliance
		public void AllianceJoined(Alliance joinedAlliance, string error = "")
		{
			// Make the alliance menu visible again
			GetComponent<CanvasGroup>().interactable = true;
			
			MainSceneUIManager mainManager = TempSingleton<MainSceneUIManager>.Instance;
			
			// Close wait panel
			mainManager.loadingPanel.SetActive(false);
			
			// A null alliance means the join failed, and error carries the message to show.
			if (joinedAlliance != null)
			{
				// Store alliance info on the AllianceManager
				SingletonManager<AllianceManager>.Instance.playerAlliance = joinedAlliance;
				
				// Add alliance membership info to the player
				UserManager userManager = SingletonManager<UserManager>.Instance;
				userManager.user.AllianceId = joinedAlliance.AllianceId;
				userManager.user.AllianceName = joinedAlliance.AllianceName;
				userManager.user.AllianceSpriteId = joinedAlliance.AllianceSpriteId;
				// Joining only files an application, so the player starts as Applicant until
				// approved.
				userManager.user.AllianceMembership = AllianceMembership.Applicant;
				
				// Show a success message to the user
				mainManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance"), string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You sent the application to \"{0}\"!"), joinedAlliance.AllianceName), false);
				// Runs after the user fields above are set, so the info panel shows the new
				// alliance.
				mainManager.UpdateInfoPanel();
				
				// Update the notification icons on the Council room
				allianceRoomEntity.CheckNotifications();
				
				// Close the menu after the user joins the Alliance
				CloseMenu();
			}
			else
			{
				// Show an error
				mainManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error, true);
			}
		}
		
		// This function returns the game object of the singleton class
		public static GameObject GetGameObject()
		{
			// Null until the first instance has run Awake.
			return singletonObject;
		}
		
		// This function opens the alliance edit panel
		public void OpenEditAlliance()
		{
			// Change title text of menu
			titleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Edit");
			
			// Enable the edit panel
			allianceMenuMainPanel.SetActive(false);
			allianceMenuEditPanel.SetActive(true);
			
			// Store alliance info in the menu
			alliance = SingletonManager<AllianceManager>.Instance.playerAlliance;

			// The type toggle works on this local flag. It reaches the alliance only in
			// ConfirmEdit, and closing without confirming drops it.
			editAllianceIsPrivate = alliance.RequiresApproval;
			
			// Update values clientside
			allianceMenuEditPanelNameText.text = alliance.AllianceName;
			
			Singleton<SharedManager>.Instance.SetImageWithUnitySprite(allianceMenuEditPanelBadgeIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteById(alliance.AllianceSpriteId), true);
			
			// The min trophy field starts from the current value, so confirming without edits
			// keeps it.
			allianceMenuEditPanelMinTrophyTextField.GetComponent<InputField>().text = alliance.MinTrophyRequired.ToString();
			
			allianceMenuEditPanelAllianceTypeButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(editAllianceIsPrivate ? "Private" : "Public");
			
			allianceMenuEditPanelDescriptionTextField.GetComponent<InputField>().text = alliance.AllianceDescription;
		}
		
		// This function closes the edit alliance menu
		public void CloseEditAlliance()
		{
			// Change title text of menu
			titleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance");
			
			// Update info panel
			UpdateAllianceInfo();
			
			// Disable the edit panel
			allianceMenuMainPanel.SetActive(true);
			allianceMenuEditPanel.SetActive(false);
		}
		
		// This function updates the Alliance info display
		public void UpdateAllianceInfo()
		{
			Singleton<SharedManager>.Instance.SetImageWithUnitySprite(allianceMenuInfoLogoIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteById(alliance.AllianceSpriteId), true);
			allianceMenuInfoNameText.text = alliance.AllianceName;
			allianceMenuInfoRankingText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ranking") + ": " + alliance.Ranking;
			allianceMenuInfoTrophyText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Trophy") + ": " + alliance.Trophy;
			allianceMenuInfoMinTrophyText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Min Trophy") + ": " + alliance.MinTrophyRequired;
			allianceMenuInfoTotalMembersText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Members") + ": " + alliance.NumberOfMembers;
			allianceMenuInfoDescriptionText.text = alliance.AllianceDescription;
			
			// Hide Edit / Leave active buttons unless it's the player's Alliance
			if (SingletonManager<AllianceManager>.Instance.playerAlliance == alliance)
			{
				// Leave and edit apply only when the displayed alliance is the player's own.
				allianceMenuInfoLeaveButton.SetActive(true);
				// Only Founder and CoFounder may edit.
				allianceMenuInfoEditButton.SetActive(SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Founder || SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.CoFounder);
				// && binds before ||. The station button shows for ranks above Noob when the
				// alliance has a ship user (non-zero id), and always for Founder and CoFounder.
				allianceMenuInfoStationButton.SetActive(SingletonManager<UserManager>.Instance.user.AllianceMembership > AllianceMembership.Noob && alliance.AllianceShipUserId != 0 || (SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Founder || SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.CoFounder));
			}
			else
			{
				allianceMenuInfoLeaveButton.SetActive(false);
				allianceMenuInfoEditButton.SetActive(false);
				allianceMenuInfoStationButton.SetActive(false);
			}
		}
		
		// This function opens the station management panel
		public void OpenEditStation()
		{
		}
		
		// This function opens the badge edit panel
		public void OpenEditBadge()
		{
		}
		
		// This function opens the edit location panel
		public void OpenEditLocation()
		{
		}
		
		// This function changes the alliance type
		public void ChangeAllianceType()
		{
			// Only the local flag changes. Nothing is sent until ConfirmEdit.
			editAllianceIsPrivate = !editAllianceIsPrivate;
			allianceMenuEditPanelAllianceTypeButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(editAllianceIsPrivate ? "Private" : "Public");
		}
		
		// This function confirms all edits
		public void ConfirmEdit()
		{
			// Description and type are always written. Min trophy changes only when the text
			// parses as an int, so "abc" or an empty field keeps the old value. The local alliance
			// is updated before UpdateAlliance, which takes no callback.
			alliance.AllianceDescription = allianceMenuEditPanelDescriptionTextField.GetComponent<InputField>().text;
			int minTrophy;
			if (int.TryParse(allianceMenuEditPanelMinTrophyTextField.GetComponent<InputField>().text, out minTrophy))
			{
				alliance.MinTrophyRequired = minTrophy;
			}
			alliance.RequiresApproval = editAllianceIsPrivate;
			
			// Update the local alliance info
			SingletonManager<AllianceManager>.Instance.playerAlliance = alliance;
			
			// Execute update alliance function
			SingletonManager<AllianceManager>.Instance.UpdateAlliance(alliance.AllianceId, alliance.AllianceName, alliance.AllianceDescription, alliance.AllianceCountryCode, alliance.AllianceSpriteId, alliance.MinTrophyRequired, alliance.RequiresApproval);
			
			// UpdateAllianceInfo
			CloseEditAlliance();
			
			// Update Main UI
			uiManager.UpdateInfoPanel();
		}
		
		// This function opens the members options panel
		public void OpenMembersOptionsPanel()
		{
			SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
			
			// This function edits the members options panel
			UpdateMembersOptionsPanel();
			
			// Activate the members options panel
			allianceMenuMembersOptionsPanel.SetActive(true);
		}
		
		// This function updates the members options panel
		public void UpdateMembersOptionsPanel()
		{
			// Hide or show founder button
			allianceMenuMembersFounderButton.SetActive(SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Founder);
			
			// Hide some buttons if the member is an applicant
			switch (selectedMember.AllianceMembership)
			{
				case AllianceMembership.Applicant:
				{
					// An applicant can only be approved, not promoted or demoted.
					allianceMenuMembersApproveButton.SetActive(true);
					allianceMenuMembersPromoteButton.SetActive(false);
					allianceMenuMembersDemoteButton.SetActive(false);
					
					break;
				}
				default:
				{
					allianceMenuMembersApproveButton.SetActive(false);
					// Promote is also disabled unless the viewer outranks the member, and for a
					// CoFounder. PromoteMember caps the rank at CoFounder, so Founder is reached
					// only through ConfirmFounder.
					allianceMenuMembersPromoteButton.SetActive(true);
					// Demote is disabled for Member, because DemoteMember never lowers a rank
					// below Member.
					allianceMenuMembersDemoteButton.SetActive(true);
					
					// Only founders can promote member to co-founder
					allianceMenuMembersPromoteButton.GetComponent<Button>().interactable = selectedMember.AllianceMembership < SingletonManager<UserManager>.Instance.user.AllianceMembership && selectedMember.AllianceMembership != AllianceMembership.CoFounder;
					
					// You cannot demote an alliance member
					allianceMenuMembersDemoteButton.GetComponent<Button>().interactable = selectedMember.AllianceMembership != AllianceMembership.Member;
					
					break;
				}
			}
		}
		
		// This function closes the members option panel
		public void CloseMembersOptionsPanel()
		{
			SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
			
			// Dectivate the members options panel
			allianceMenuMembersOptionsPanel.SetActive(false);
		}
		
		// This function lets officers or higher approve a member waiting to join an Alliance
		public void ApproveMember()
		{
			// Server code
			SingletonManager<AllianceManager>.Instance.ApproveMember(selectedMember.Id);
			
			// Clientside code
			selectedMember.AllianceMembership = AllianceMembership.Member;
			
			// Update row display
			UpdateAllianceMembers();
			
			// Close the members panel
			CloseMembersOptionsPanel();
		}
		
		// This function kicks a member out of the Alliance
		public void KickMember()
		{
			// Kicking sets the membership to None, and ConfirmKick handles the server's answer.
			SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
			
			// Create a download delegate
			SimpleManager.DownloadDelegate execute = ConfirmKick;
			
			// Create temp action
			Action tempAction = delegate
			{
				// Set member's role to None
				SingletonManager<AllianceManager>.Instance.SetMembership(selectedMember.Id, AllianceMembership.None.ToString(), execute);
			};
			
			// Show notification message
			uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance Membership"), string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Are you sure you want to kick {0} from the Alliance?"), selectedMember.Name), tempAction, 3f);
		}
		
		// This function runs when the kick function is successful
		public void ConfirmKick(string url, string message, bool success, Action failAction = null)
		{
			if (success)
			{
				KickSuccessful();
			}
			else
			{
				// Create temp action
				Action tempAction = delegate
				{
					// Force update the alliance member list
					UpdateAllianceMembers();
					// On failure the rows are refreshed and the options panel closed, but only
					// once the popup is dismissed.
					allianceMenuMembersOptionsPanel.SetActive(false);
				};
				
				// Show an error
				uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You are unable to kick this member at this time. Please try again later."), true, tempAction);
			}
		}
		
		// This function runs when the Kick function is successfully executed on the server
		public void KickSuccessful()
		{
			// Update local information
			alliance.NumberOfMembers -= 1;
			// Local totals drop by the kicked member. E.g. 5 members with 1000 trophies minus a
			// 200-trophy member gives 4 members and 800.
			alliance.Trophy -= selectedMember.Trophy;
			selectedMember.AllianceMembership = AllianceMembership.None;
			// A zero AllianceId no longer matches the alliance, so UpdateAllianceMembers destroys
			// that row.
			selectedMember.AllianceId = 0;
			
			// Update row display
			allianceMembers.Remove(selectedMember);
			// The row is removed by the AllianceId mismatch, not by the Remove above.
			UpdateAllianceMembers();
			
			// Close the members panel
			allianceMenuMembersOptionsPanel.SetActive(false);
		}
		
		// This function promotes a member
		public void PromoteMember()
		{
			// Increase alliance membership
			selectedMember.AllianceMembership = (AllianceMembership)Mathf.Min((int)selectedMember.AllianceMembership + 1, (int)AllianceMembership.CoFounder);
			
			// Server code
			SingletonManager<AllianceManager>.Instance.SetMembership(selectedMember.Id, selectedMember.AllianceMembership.ToString());
			
			// Update row display
			UpdateAllianceMembers();
			
			// Close the members panel
			CloseMembersOptionsPanel();
		}
		
		// This function demotes a member
		public void DemoteMember()
		{
			// Decrease alliance membership
			selectedMember.AllianceMembership = (AllianceMembership)Mathf.Max((int)selectedMember.AllianceMembership - 1, (int)AllianceMembership.Member);
			
			// Server code
			SingletonManager<AllianceManager>.Instance.SetMembership(selectedMember.Id, selectedMember.AllianceMembership.ToString());
			
			// Update row display
			UpdateAllianceMembers();
			
			// Close the members panel
			CloseMembersOptionsPanel();
		}
		
		// This function makes a member the founder of the alliance
		public void MakeMemberFounder()
		{
			SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
			
			// Create temp action
			Action tempAction = delegate
			{
				// Make member the founder
				ConfirmFounder();
			};
			
			// Show notification message
			uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance Membership"), string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Are you sure you want to make {0} the Founder of the Alliance? You will lose Founder privileges and become a Co-Founder instead."), selectedMember.Name), tempAction, 3f);
		}
		
		// This function is called to confirm the founder change
		public void ConfirmFounder()
		{
			// Server code
			SingletonManager<AllianceManager>.Instance.SetMembership(selectedMember.Id, AllianceMembership.Founder.ToString());
			
			// Clientside code
			selectedMember.AllianceMembership = AllianceMembership.Founder;
			// The viewer drops to CoFounder locally, so the refresh below recomputes every
			// settings button with the lower rank.
			SingletonManager<UserManager>.Instance.user.AllianceMembership = AllianceMembership.CoFounder;
			
			// Update row display
			UpdateAllianceMembers();
			
			// Close the members panel
			allianceMenuMembersOptionsPanel.SetActive(false);
		}
		
		// This function updates the alliance members display
		public void UpdateAllianceMembers()
		{
			// Update alliance members display from the game object
			foreach (Transform child in allianceMenuMembersList.transform)
			{
				// Edit display elements
				AllianceMenuMembersSelection allianceMemberSR = child.gameObject.GetComponent<AllianceMenuMembersSelection>();
				
				// Remove member from display if they have been kicked
				if (allianceMemberSR.user.AllianceId != alliance.AllianceId)
				{
					// Unity defers Destroy to the end of the frame, so enumerating the children
					// here is not disturbed.
					Destroy(child.gameObject);
					
					continue;
				}
				
				// Update the member if the member is the user
				if (allianceMemberSR.user.Id == SingletonManager<UserManager>.Instance.user.Id)
				{
					// The own row is rebound to UserManager's user, so local rank changes such as
					// ConfirmFounder's show up.
					allianceMemberSR.user = SingletonManager<UserManager>.Instance.user;
				}
				
				allianceMemberSR.playerNameText.text = allianceMemberSR.user.Name;	
				allianceMemberSR.playerRoleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(allianceMemberSR.user.AllianceMembership.ToString());
				Singleton<SharedManager>.Instance.SetImageWithUnitySprite(allianceMemberSR.playerLogoIcon.GetComponent<Image>(), allianceMemberSR.user.IconSprite, true);
				allianceMemberSR.crewDonatedText.text = allianceMemberSR.user.CrewDonated.ToString();
				allianceMemberSR.crewReceivedText.text = allianceMemberSR.user.CrewReceived.ToString();
				allianceMemberSR.trophyText.text = allianceMemberSR.user.Trophy.ToString();
				
				// Settings button permissions
				if (SingletonManager<UserManager>.Instance.user.AllianceMembership > AllianceMembership.Applicant && allianceMemberSR.user.Id != SingletonManager<UserManager>.Instance.user.Id && SingletonManager<UserManager>.Instance.user.AllianceMembership > allianceMemberSR.user.AllianceMembership)
				{
					// Unlike UpdateAllianceMenu, this also disables the button on rows the viewer
					// no longer outranks.
					allianceMemberSR.settingsButton.GetComponent<CanvasGroup>().alpha = 1;
					allianceMemberSR.settingsButton.GetComponent<CanvasGroup>().interactable = true;
					allianceMemberSR.GetComponent<Button>().interactable = true;
				}
				else
				{
					allianceMemberSR.settingsButton.GetComponent<CanvasGroup>().alpha = 0;
					allianceMemberSR.settingsButton.GetComponent<CanvasGroup>().interactable = false;
					allianceMemberSR.GetComponent<Button>().interactable = false;
				}
			}
		}
	}
}
