/*
 * Serializable record for one level: its number, name, scene asset and ServersToWin count. The
 * constructor only copies its four arguments into these fields.
 */
using UnityEngine;

[System.Serializable]
public class LevelData
{
        [SerializeField] public int LevelNumber;
        [SerializeField] public string LevelName;
        [SerializeField] public Object Scene;
        [SerializeField] public int ServersToWin;

        public LevelData(string levelName, Object scene, int levelNumber, int serversToWin)
        {
                LevelName = levelName;
                Scene = scene;
                LevelNumber = levelNumber;
                ServersToWin = serversToWin;
        }
}
