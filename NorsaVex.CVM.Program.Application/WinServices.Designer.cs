namespace NorsaVex.CVM.Program.Application {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class WinServices : global::System.Configuration.ApplicationSettingsBase {
        
        private static WinServices defaultInstance = ((WinServices)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new WinServices())));
        
        public static WinServices Default {
            get {
                return defaultInstance;
            }
        }
    }
}
