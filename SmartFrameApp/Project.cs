/*
 * Holds build and product information as compile-time constants: GenericProjectDescriptor gives
 * placeholder defaults, and ProjectDescriptor redeclares a subset with the actual values, hiding
 * the base ones.
 */
using System;

public class GenericProjectDescriptor
{
        public const string Company = "Contoso Radar GmbH";
        public const string CompanyShort = "branetor";
        public const string CompanyDomain = "branetor.de";
        public const string Configuration = "release";
        public const string ID = "7e927973-56f1-4e10-ac6e-92d634c25ca6";
        public const bool COMvisible = false;
        public const string Name = "Unknown";
        public const string Description = "";
        public const string FirstYear = "";
        public const string LastYear = "";
        public const string Trademark = "";
        public const string Culture = "";

        public const string CompilationTime = "SW";
        public const string CompilationDate = "Tools";

        public const string Major = "0";
        public const string Minor = "0";
        public const string Build = "0";
        public const string Revision = "0";
        
        public const String Title = "Traffic UI v 4.4";
        public const String DevYears = "2009-2025";
        public const String Version = "4.4";
        public const String FileVersion = "4.4.16734.0";
        public const String Compilation  = "compiled @11:42 09.09.2025";
        public const String Copyright = "Copyright © " + DevYears;
        public const String CopyrightCompany = Copyright + " " + Company;
}

/// <summary>
/// Members not redeclared here, such as Title, Version or Revision, resolve to the base values;
/// being constants, their values are copied into any code that uses them when that code is
/// compiled.
/// </summary>
public class ProjectDescriptor : GenericProjectDescriptor
{
        public const string Name = "Traffic UI";
        public const string Build = "16734";

        public const string LastYear = "2025";
        public const string CompilationTime = "11:42";
        public const string CompilationDate = "09.09.2025";

        public const string FirstYear = "2009";
        public const string Major = "4";
        public const string Minor = "4";
}
