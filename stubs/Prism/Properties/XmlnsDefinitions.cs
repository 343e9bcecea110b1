// Stand-in for Prism (the XAML namespace http://prismlibrary.com/), written for the POS program.
// Maps the prism: prefix used in XAML (App.xaml's prism:PrismApplication, attached properties
// such as prism:RegionManager.RegionName) onto this assembly's namespaces.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Commands")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Events")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Services.Dialogs")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Ioc")]
