// Stand-in for Prism 6, which no registry serves: the XAML namespace of its WPF members.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
