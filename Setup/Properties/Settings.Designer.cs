namespace Setup.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfPrerequisite xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:" +
            "xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n        <Prerequisite Path=\"PreReq\\dotNet" +
            "Fx.exe\" Arguments=\"/lang:ENU /qb /norestart\">\r\n          <Lookups>\r\n            <Lo" +
            "okup RegistryKey=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v3" +
            ".5\" RegistryValue=\"SP\" RegistryData=\"1\" />\r\n          </Lookups>\r\n        </Prerequi" +
            "site>\r\n        <Prerequisite Path=\"Msiexec.exe\" Arguments=\"/I PreReq\\DwfViewer\\Setup" +
            "DesignReview2009.msi REBOOT=ReallySuppress ADSK_DESKTOPSHORTCUT_1=0\">\r\n          <Look" +
            "ups>\r\n            <Lookup RegistryKey=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Autodesk\\Design R" +
            "eview\\ProductInfo\" RegistryValue=\"ProductCode\" RegistryData=\"{450063AA-643B-417C-8C" +
            "F5-405BA3F4EF40}\" />\r\n          </Lookups>\r\n        </Prerequisite>\r\n        <Prere" +
            "quisite Path=\"regedit.exe\" Arguments=\"/s PreReq\\DwfViewer\\VCredist_2005_SP1.reg\">\r\n  " +
            "        <Lookups>\r\n            <Lookup RegistryKey=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Micro" +
            "soft\\Windows\\CurrentVersion\\Uninstall\\{7299052b-02a4-4627-81f2-1818da5d550d}\" Registr" +
            "yValue=\"DisplayVersion\" RegistryData=\"8.0.56336\" />\r\n          </Lookups>\r\n        <" +
            "/Prerequisite>\r\n        <Prerequisite Path=\"Msiexec.exe\" Arguments=\"/P PreReq\\DwfViewe" +
            "r\\SetupDesignReview2009SP1.msp REBOOT=ReallySuppress\">\r\n          <Lookups>\r\n          " +
            "  <Lookup RegistryKey=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\U" +
            "ninstall\\{450063AA-643B-417C-8CF5-405BA3F4EF40}\" RegistryValue=\"DisplayVersion\" Regist" +
            "ryData=\"9.1.127\" />\r\n          </Lookups>\r\n        </Prerequisite>\r\n        <Prereq" +
            "uisite Path=\"cmd.exe\" Arguments=\"/c xcopy /y/r PreReq\\DwfViewer\\*.dll &quot;%ProgramFile" +
            "s%\\Autodesk\\Autodesk Design Review\\EComposite\\&quot;\">\r\n          <Lookups>\r\n       " +
            "     <Lookup Filesystem=\"%ProgramFiles%\\Autodesk\\Autodesk Design Review\\EComposite\\EMode" +
            "lViewer.dll\" FilesystemFileVersion=\"9.1.0.128\" />\r\n            <Lookup Filesyst" +
            "em=\"%ProgramFiles%\\Autodesk\\Autodesk Design Review\\EComposite\\ECompositeEditor.dll\" Fi" +
            "lesystemFileVersion=\"9.1.0.128\" />\r\n          </Lookups>\r\n        </Prerequisite>\r\n  " +
            "      <Prerequisite Path=\"cmd.exe\" Arguments=\"/c regsvr32.exe /s &quot;%ProgramFiles%\\Auto" +
            "desk\\Autodesk Design Review\\EComposite\\EModelViewer.dll&quot;\">\r\n          <Lookups>\r" +
            "\n            <Lookup Filesystem=\"%ProgramFiles%\\Autodesk\\Autodesk Design Review\\EComposi" +
            "te\\EModelViewer.dll\" FilesystemFileVersion=\"9.1.0.128\" />\r\n          </Lookups>\r\n      " +
            "  </Prerequisite>\r\n        <Prerequisite Path=\"cmd.exe\" Arguments=\"/c regsvr32.exe /s " +
            "&quot;%ProgramFiles%\\Autodesk\\Autodesk Design Review\\EComposite\\ECompositeEditor.dll&q" +
            "uot;\">\r\n          <Lookups>\r\n            <Lookup Filesystem=\"%ProgramFiles%\\Autodesk\\Au" +
            "todesk Design Review\\EComposite\\ECompositeEditor.dll\" FilesystemFileVersion=\"9.1.0.128" +
            "\" />\r\n          </Lookups>\r\n        </Prerequisite>\r\n        <Prerequisite Path=\"PreR" +
            "eq\\vcredist_x86.exe\" Arguments=\"/q:a\">\r\n          <Lookups>\r\n            <Lookup Regi" +
            "stryKey=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{8" +
            "37b34e3-7c30-493c-8f6a-2b0f04e2912c}\" RegistryValue=\"DisplayVersion\" RegistryData=\"8.0" +
            ".59193\" />\r\n          </Lookups>\r\n        </Prerequisite>\r\n      </ArrayOfPrerequisit" +
            "e>")]
        public Prerequisites Prerequisites {
            get {
                return ((Prerequisites)(this["Prerequisites"]));
            }
        }
    }
}
