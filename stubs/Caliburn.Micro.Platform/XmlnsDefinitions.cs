// Stands in for the XAML namespace map of Caliburn.Micro (WPF platform part).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro.Xaml")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro.Xaml")]
