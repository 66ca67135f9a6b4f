// Stand-in for setup calling the installer: Mono's installutil runs Install even for /u and hands
// no options on. Usage: InstallUtil.exe [/u] [/NAME=value ...] Assembly.dll. It runs every
// [RunInstaller(true)] installer of the assembly, with the options in Context.Parameters.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class InstallUtil
{
    static void Main( string[] args )
    {
        bool uninstall = args.Contains( "/u" ) || args.Contains( "/uninstall" );
        string[] options = args.Where( arg => arg.Contains( "=" ) ).Select( arg => arg.TrimStart( '/', '-' ) ).ToArray();

        foreach( Type type in Assembly.LoadFrom( args.Last() ).GetTypes() )
        {
            var runInstaller = type.GetCustomAttribute<RunInstallerAttribute>();
            if( runInstaller == null || !runInstaller.RunInstaller )
                continue;

            var installer = (Installer)Activator.CreateInstance( type );
            installer.Context = new InstallContext( null, options );
            if( uninstall )
                installer.Uninstall( new Hashtable() );
            else
                installer.Install( new Hashtable() );
            Console.WriteLine( ( uninstall ? "Deinstalliert: " : "Installiert: " ) + type.FullName );
        }
    }
}
