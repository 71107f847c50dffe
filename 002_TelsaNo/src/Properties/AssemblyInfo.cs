using Xamarin.Forms.Xaml;

// Every page is XAML-compiled, EnderecoCliente too (its class has no attribute of its own).
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
