// Stand-ins for three small outside assets, written from the game's calls: Lean Localization
// (the phrases in the code are Russian, and this stand-in has that language only), SimpleDiskUtils
// (text files on disk) and the scene fader Initiate (loads the scene through SceneManager).
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lean.Localization
{
    public static class LeanLocalization
    {
        public static string GetTranslationText(string phrase)
        {
            return phrase;
        }
    }
}

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>Null when the file is missing.</summary>
        public static string LoadTextFile(string filePath)
        {
            return File.Exists(filePath) ? File.ReadAllText(filePath) : null;
        }

        public static void SaveTextFile(string text, string filePath)
        {
            File.WriteAllText(filePath, text);
        }
    }
}

public static class Initiate
{
    public static void Fade(string scene, Color color, float speed)
    {
        SceneManager.LoadScene(scene);
    }
}
