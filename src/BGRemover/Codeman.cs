/*
 * Holds fixed product identity strings, such as the product number, version texts, registry paths
 * and display names, as static fields read by other code, for example by App when it calls
 * Init_GUI.
 */
namespace BGRemover {
  internal static class Codeman {
    public static string ProductNumber = "2757";
    public static string ObjectName = "BackgroundRemover2";
    public static string ModuleName = "BGRemover";
    public static string VersionShort = "2.0.2";
    public static string VersionLong = "2.0.2.3 (2757)";
    public static string UpdateVersionShort = "2.0.2";
    public static string DisplayVersionShort = "2.0.2";
    public static string DisplayVersionLong = "2.0.2.3 (2757)";
    /// <summary>
    /// Passed to Init_GUI; the field below is the same path without its leading "Software" segment.
    /// </summary>
    public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Background Remover 2";
    public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Background Remover 2";
    /// <summary>
    /// Used by Init_GUI and in the default text for a bare -i argument.
    /// </summary>
    public static string ApplicationName = "Pelmerel Background Remover 2";
    public static string ApplicationNameNoSpace = "PelmerelBackgroundRemover2";
    public static string ApplicationCompany = "Pelmerel";
    public static string ApplicationCopyright = "Copyright (C) 2008-2025 Pelmerel Technology GmbH & Co. KG";
  }
}
