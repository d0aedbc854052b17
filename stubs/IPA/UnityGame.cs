// Stand-in for BSIPA's IPA.Utilities.UnityGame: the UserData folder is the one the run chooses.
namespace IPA.Utilities
{
    public static class UnityGame
    {
        public static string UserDataPath { get; set; } = "UserData";
    }
}
