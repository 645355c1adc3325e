// Namespaces the first commit's files import but whose types are not part of this app.
namespace TorvaNia.Base.Resources { }
namespace TorvaNia.Base.Settings { }
namespace TorvaNia.Base.Utilities { }
namespace TorvaNia.Base.ViewModels.Home { }
namespace TorvaNia.Base.Views.StoreLocator { }
