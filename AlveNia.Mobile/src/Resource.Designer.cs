#pragma warning disable 1591

namespace AlveNia.Mobile {
    
    
    /// <summary>
    /// Helper class that provides compile-time capabilities to calling assembly resources outside of Android project
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.BuildTools.ResourceDesigner.ResourceConstantGenerator", "2.1.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
        
        public Resource() {
        }
    }
}
#pragma warning restore 1591
