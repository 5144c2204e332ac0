/*
 * Example of the build environment base class: loads the settings file named first on the command
 * line, prints each property, then prints the environment variable named second.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using BuildEnvironmentPluginBaseClass;

namespace BuildEnvironmentExample
{
    class Program
    {
        static void Main(string[] args)
        {
            BuildEnvironment environment;
            using (FileStream stream = File.OpenRead(args[0]))
            {
                environment = (BuildEnvironment)new XmlSerializer(typeof(BuildEnvironment)).Deserialize(stream);
            }

            foreach (PropertyInfo property in typeof(BuildEnvironment).GetProperties())
            {
                Console.WriteLine(property.Name + ": " + property.GetValue(environment));
            }

            // Without a second argument the variable's name is null; on the .NET Framework the
            // error path then prints its message and logs to errorlog.txt.
            String variable = args.Length > 1 ? args[1] : null;
            Console.WriteLine(variable + "=" + BuildEnvironment.ReadEnvironmentVriables(variable));
        }
    }
}
