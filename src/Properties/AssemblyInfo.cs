using Xamarin.Forms.Xaml;

// Every page and view is compiled by XamlC, not only those that carry the attribute themselves.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
