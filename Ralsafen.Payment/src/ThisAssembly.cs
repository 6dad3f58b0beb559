using System;

/// <summary>Provides compile-time Git information for use at run-time.</summary>
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[global::System.Runtime.CompilerServices.CompilerGenerated]
internal static partial class ThisAssembly
{
    /// <summary>Gets a value indicating whether the build is relatively clean, with no local modifications.</summary>
    /// <value>The default value is <see langword="false" />.</value>
    internal const bool IsPublicRelease = true;

    /// <summary>Gets a value indicating whether the build is a relatively clean public release.</summary>
    /// <value>The default value is <see langword="false" />.</value>
    internal const bool IsPrerelease = true;

    /// <summary>Gets the date of the last commit to the repository, if available.</summary>
    /// <value>The default value is <see langword="DateTime.MinValue" />.</value>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638550150210000000, global::System.DateTimeKind.Utc);

    /// <summary>Gets the full Git commit ID, if available.</summary>
    /// <value>The default value is <c>""</c>.</value>
    internal const string GitCommitId = "2ab052198113a0599a936b8bbc716ae391256947";

    /// <summary>Gets the assembly version.</summary>
    /// <value>The value of <see cref="AssemblyVersion" />.</value>
    internal const string AssemblyInformationalVersion = "1.0.96-beta+2ab0521981";

    /// <summary>Gets the assembly file version.</summary>
    /// <value>The value of <see cref="AssemblyFileVersion" />.</value>
    internal const string AssemblyFileVersion = "1.0.96.10928";

    /// <summary>
    /// The major, minor, build, and revision numbers of all of these values are the same.
    /// In addition, the version height and git commit ID are always available in the last two version fields.
    /// </summary>
    internal const string AssemblyVersion = "1.0.96.0";

    /// <summary>The Configuration property of the target assembly.</summary>
    internal const string AssemblyConfiguration = "Release";


    /// <summary>
    /// The name and version number of the assembly being built.
    /// This is either the assembly name and assembly version specified directly in AssemblyInfo or Directory.Build.props,
    /// or a combination of the values specified in AssemblyInfo/Directory.Build.props and/or implied by
    /// Version.json and MSBuild's implicit assembly version.
    /// </summary>
    internal const string AssemblyName = "Ralsafen.Payment.Core";

    /// <summary>
    /// The default title of this assembly.
    /// A title can be specified in AssemblyInfo/Directory.Build.props, or a default can come from
    /// <see cref="AssemblyName"/>.
    /// </summary>
    internal const string AssemblyTitle = "Ralsafen.Payment.Core";

    /// <summary>Gets the default root namespace for an assembly.</summary>
    /// <value>The value of <see cref="AssemblyName"/>.</value>
    internal const string RootNamespace = "Ralsafen.Payment.Core";

}
