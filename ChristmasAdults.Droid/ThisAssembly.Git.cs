/// <summary>
/// Exposes source-control details of the build as constants, with nested classes separating the
/// base version from the semantic version; because they are constants, other assemblies copy these
/// values into their own code when they compile.
/// </summary>
internal class ThisAssembly
{
    public class Git
    {
      public const bool IsDirty = false;
      /// <summary>
      /// Holds the same value as IsDirty, as text.
      /// </summary>
      public const string IsDirtyString = "false";
      public const string Branch = "beta-4.4.0-pre1";
      public const string Commit = "545ce131d";
      public const string Sha = "545ce131dbd4b583657169469c734b53c9d7a474";
      public const string Commits = "280";
      public const string Tag = "beta-4.4.0-pre1";
      public const string BaseTag = "beta-4.4.0-pre1";
    public class BaseVersion
    {
      public const string Major = "4";
      public const string Minor = "4";
      public const string Patch = "0";
    }

    public class SemVer
    {
      public const string Major = "4";
      public const string Minor = "4";
      /// <summary>
      /// This Patch equals Commits ("280"), not BaseVersion.Patch ("0").
      /// </summary>
      public const string Patch = "280";
      public const string Label = "";
      public const string DashLabel = "";
      public const string Source = "File";
    }
    }
}
