using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AdventureSceneController : MonoBehaviour
    {
        public static Battle missionBattle;
        public bool battleStarted;
        public bool enemiesScanned;
        public List<CharacterEntity> playerCharacterEntities = new List<CharacterEntity>();
        public List<CharacterEntity> enemyCharacterEntities = new List<CharacterEntity>();
        public List<CharacterEntity> battleCharacterEntities = new List<CharacterEntity>();
        public CharacterEntity playerDefender;
        public MissionEvent Event;

        public void AddCrewToBattle(CharacterEntity characterEntity)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void RemoveCrewFromBattle(CharacterEntity characterEntity)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void MoveCharacterToAttackTarget(CharacterEntity attacker, CharacterEntity target)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void GiveCharacterRandomCommand(CharacterEntity characterEntity)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void SetCharacterToDefend(CharacterEntity characterEntity)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void RevealEnemies()
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void StartAdventure()
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void AttemptEscape()
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void FinalizeBattle(OutcomeType outcome)
        {
            throw new System.NotImplementedException("[Adventure]");
        }

        public void ReturnToMainScene()
        {
            throw new System.NotImplementedException("[Adventure]");
        }
    }
}
