namespace acad_bimtools {
    /// <summary>
    ///   Třída prostředků se silnými typy pro vyhledávání lokalizovaných řetězců atd.
    /// </summary>
    // Tato třída byla vygenerována nástrojem StronglyTypedResourceBuilder
    // třídou pomocí nástroje, například ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a spusťte nástroj ResGen
    // s argumentem /str, nebo znovu sestavte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Commands {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Commands() {
        }
        
        /// <summary>
        ///   Vrací ResourceManager pro vyhledávání lokalizovaných prostředků používaných touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("acad_bimtools.Commands", typeof(Commands).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepíše vlastnost CurrentUICulture aktuálního vlákna pro všechna
        ///   vyhledávání prostředků pomocí této třídy prostředků se silnými typy.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, podobný MyCommandLocal.
        /// </summary>
        internal static string MyCommandLocal {
            get {
                return ResourceManager.GetString("MyCommandLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, podobný MyLispFunctionLocal.
        /// </summary>
        internal static string MyLispFunctionLocal {
            get {
                return ResourceManager.GetString("MyLispFunctionLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, podobný MyPickFirstLocal.
        /// </summary>
        internal static string MyPickFirstLocal {
            get {
                return ResourceManager.GetString("MyPickFirstLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, podobný MySessionCmdLocal.
        /// </summary>
        internal static string MySessionCmdLocal {
            get {
                return ResourceManager.GetString("MySessionCmdLocal", resourceCulture);
            }
        }
    }
}
