using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Regiser Table")]
[assembly: AssemblyDescription("Author:ElneLio")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("ElneLio")]
[assembly: AssemblyProduct("Register Table")]
[assembly: AssemblyCopyright("Copyright © ElneLio 2025")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("f45bb4fe-b813-4f2f-9939-a7dc44ddc9d5")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.0.0.5")]

namespace RegTable.Model
{
    internal class AssemblyInfo
    {
        public static string Title
        {
            get;set;
        }

        public static string ProductName
        {
            get; set;
        }

        public static string Version
        {
            get; set;
        }

        public static string Copyright
        {
            get; set;
        }

        public static string CompanyName
        {
            get; set;
        }

        public static string Description
        {
            get; set;
        }

        public static bool IsDebugMode { get; set; }

        public static void GetAssemblyInfo()
        {
            Assembly info = System.Reflection.Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)info.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
            AssemblyProductAttribute product = (AssemblyProductAttribute)info.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
            AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)info.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
            AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)info.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
            AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)info.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];
            var version = info.GetName().Version;
            Title = title.Title;
            ProductName = product.Product;
            Version = version.ToString();
            Copyright = copyright.Copyright.ToString();
            CompanyName = company.Company;
            Description = description.Description;
            IsDebugMode = false;
        }
    }
}
