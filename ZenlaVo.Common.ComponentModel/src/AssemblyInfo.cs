using System;
using System.Reflection;
using System.Runtime.InteropServices;

// Información general sobre un ensamblado se controla mediante el siguiente 
// conjunto de atributos. Cambie estos atributos para modificar la información
// asociada con un ensamblado.

// Revisar los valores de los atributos del ensamblado

[assembly: AssemblyTitle("ZenlaVo.Common.ComponentModel")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Company")]
[assembly: AssemblyProduct("ZenlaVo Redintegra")]
[assembly: AssemblyCopyright("Copyright © Example Company 2015")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Si establece ComVisible como false, los tipos de este ensamblado serán invisibles 
// para los componentes COM. Si necesita obtener acceso a un tipo de este ensamblado desde 
// COM, establezca el atributo ComVisible como true en este tipo.

[assembly: ComVisible(false)]

// El siguiente GUID sirve como identificador de la biblioteca
// de tipos si este proyecto está expuesto a COM.

[assembly: Guid("b7a31cc1-eb70-444a-97e8-3fcdc781986b")]

// La información de versión para un ensamblado consiste en los siguientes cuatro valores:
//
//      Versión principal
//      Versión secundaria 
//      Número de versión
//      Revisión
//
// Puede especificar todos los valores o utilizar los valores predeterminados de revisión y número de versión 
// mediante el carácter '*', como se muestra a continuación:
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("2.1.0.0")]
