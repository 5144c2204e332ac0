/*
 * The build environment of Visual Studio (msbuild) driver projects. It reads the driver model from
 * the project file and says whether the verifier handles it.
 */
using System;
using Microsoft.Build.Construction;
using BuildEnvironmentPluginBaseClass;

namespace MsBuildEnvironment
{
    public class MsBuildEnvironmentClass : BuildEnvironment
    {
        /// <summary>
        /// The driver models that the verifier handles.
        /// </summary>
        private static string[] supportedDriverTypes = new string[] { "WDM", "KMDF", "NDIS", "STORPORT" };

        /// <summary>
        /// Returns the project's driver model: the DriverType property, with a WDM project that
        /// links ndis.lib or storport.lib in this configuration called NDIS or STORPORT. An empty
        /// string when the project sets no DriverType.
        /// </summary>
        public static string GetDriverType(string projectFile, string sdvPath, string platform, string configuration)
        {
            ProjectRootElement project = ProjectRootElement.Open(projectFile);
            String driverType = getProperty(project, "DriverType", configuration, platform);

            if (driverType.Equals("WDM", StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (ProjectItemDefinitionGroupElement group in project.ItemDefinitionGroups)
                {
                    if (!appliesTo(group.Condition, configuration, platform))
                    {
                        continue;
                    }
                    foreach (ProjectItemDefinitionElement definition in group.ItemDefinitions)
                    {
                        foreach (ProjectMetadataElement metadata in definition.Metadata)
                        {
                            if (!definition.ItemType.Equals("Link", StringComparison.InvariantCultureIgnoreCase) || !metadata.Name.Equals("AdditionalDependencies", StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }
                            foreach (String dependency in metadata.Value.Split(';'))
                            {
                                // Entries such as $(DDK_LIB_PATH)ndis.lib are compared by their
                                // file name.
                                String library = dependency.Substring(dependency.LastIndexOfAny(new char[] { '\\', '/', ')' }) + 1).Trim();
                                if (library.Equals("ndis.lib", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    driverType = "NDIS";
                                }
                                else if (library.Equals("storport.lib", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    driverType = "STORPORT";
                                }
                            }
                        }
                    }
                }
            }

            return driverType;
        }

        /// <summary>
        /// Says whether the verifier handles the driver model: result is 0 when it does, 1 when it
        /// does not. wdkPath is the project's WDKContentRoot, or empty when it sets none.
        /// </summary>
        public static bool IsSupportedDriverType(string driverType, string projectFile, string platform, string configuration, out int result, out string wdkPath)
        {
            wdkPath = getProperty(ProjectRootElement.Open(projectFile), "WDKContentRoot", configuration, platform);
            result = 1;
            foreach (String supported in supportedDriverTypes)
            {
                if (supported.Equals(driverType, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = 0;
                }
            }
            return result == 0;
        }

        /// <summary>
        /// The value of the property in the groups that apply to the configuration, a later group
        /// overriding an earlier one; empty when none sets it.
        /// </summary>
        private static string getProperty(ProjectRootElement project, string name, string configuration, string platform)
        {
            String value = String.Empty;
            foreach (ProjectPropertyGroupElement group in project.PropertyGroups)
            {
                if (!appliesTo(group.Condition, configuration, platform))
                {
                    continue;
                }
                foreach (ProjectPropertyElement property in group.Properties)
                {
                    if (property.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = property.Value;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// A group applies when it has no condition, or the standard condition for this
        /// configuration and platform, compared without regard to case.
        /// </summary>
        private static bool appliesTo(string condition, string configuration, string platform)
        {
            return String.IsNullOrEmpty(condition) || condition.Equals("'$(Configuration)|$(Platform)'=='" + configuration + "|" + platform + "'", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
