/// <summary>On each release of a new version that requires downloading new asset 
/// bundles for new level or something the version is changed to new values considering
/// mainly VersionInfo. The first version in case of Version special case, because it is set
/// to 1.1 and not 1.0.</summary>

using System;

/// <summary>
/// These are static readonly rather than const, so referencing assemblies read the current values
/// at run time instead of copies fixed at their compile time.
/// </summary>
public static class CurrentBundleVersion
{
    /// <value>The version of the bundles for gameplay setting. First version is 1.1, and not 1.0. 
    /// So instead of patters X.0.0...the patern is X.0</value>
    public static readonly string Version = "1.1";
    /// <value>The version description for internal use.</value>
    public static readonly string VersionInfo = "GP-RELEASE";
}
