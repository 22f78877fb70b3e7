/*
 * Lists the kinds of application a build can be set up for, each tied by ExtendedDescription to a
 * display title and a longer description; values are numbered explicitly from 1 to 7.
 */
namespace Privobex.BuildMaster.Applications;

using Privobex.Documentation;

public enum ApplicationDevelopmentPlatform
{
    /// <summary>
    /// Zero is the enum's default, so an unassigned value reads as NotSet; it carries no
    /// description.
    /// </summary>
    NotSet = 0,
    [ExtendedDescription(".NET Application", "Build an ASP.NET, NuGet or other .NET App.")]
    DotNet = 1,
    [ExtendedDescription(".NET Application with npm", "Build an ASP.NET with an npm front-end.")]
    DotNetWithNpm = 2,
    [ExtendedDescription("Java Application", "Build an Java application using Maven, Gradle, etc.")]
    Java = 3,
    [ExtendedDescription("Java Application with npm", "Build an Java application using Maven, Gradle, etc. with an npm front-end.")]
    JavaWithNpm = 4,
    [ExtendedDescription("Python Application", "Build an Python App or PyPI Package.")]
    Python = 5,
    [ExtendedDescription("Python Application with npm", "Build an Python App with an npm front-end.")]
    PythonWithNpm = 6,
    [ExtendedDescription("npm Application", "Build an npm App or Package using NodeJS.")]
    npm = 7,
}
