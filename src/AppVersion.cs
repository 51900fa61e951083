/*
 * Holds the application's current version number, 1.17.9.
 */
namespace EnglishTrainer;

public static class AppVersion
{
    public static readonly System.Version Current = new System.Version(1, 17, 9);
}
