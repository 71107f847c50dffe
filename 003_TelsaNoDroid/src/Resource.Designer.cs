#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourcePackageNameAttribute("TelsaNo.Droid")]
namespace TelsaNo.Droid {
	
	
	// <summary>
	// Recurso de clase que se usará en el código.
	// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		private Resource() {
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
