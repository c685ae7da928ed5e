using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("BlackBerry Enterprise Transporter")]
[assembly: AssemblyDescription("Moves BlackBerry users from one BlackBerry Enterprise Server domain to another")]
[assembly: AssemblyCompany("Northwind Devices Limited")]
[assembly: AssemblyProduct("BlackBerry Enterprise Transporter")]
[assembly: AssemblyCopyright("Copyright (c) 2009-2012 Northwind Devices Limited. All rights reserved")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
