/*
 * Provides a Xamarin.Forms view that a page feeds through two bindable properties, a click command
 * and a company store. The constructor builds the layout from the markup paired with this partial
 * class.
 */
namespace TorvaNia.Base.UIControls
{
public partial class NewRefillStoreView : global::Xamarin.Forms.ContentView {

    public Xamarin.Forms.Command ClickCommand { 
        get { return (Xamarin.Forms.Command)GetValue(ClickCommandProperty); }
        set { SetValue(ClickCommandProperty, value); }
    }
    
    /// <summary>
    /// Defaults to null, so ClickCommand returns null until a binding or setter supplies a command.
    /// </summary>
    public static readonly Xamarin.Forms.BindableProperty ClickCommandProperty = 
        Xamarin.Forms.BindableProperty.Create(propertyName:"ClickCommand", 
                                              returnType:typeof(Xamarin.Forms.Command), 
                                              declaringType:typeof(NewRefillStoreView), 
                                              defaultValue:default(Xamarin.Forms.Command));



    public TorvaNia.RxWebApi.CompanyStore Store { 
        get { return (TorvaNia.RxWebApi.CompanyStore)GetValue(StoreProperty); }
        set { SetValue(StoreProperty, value); }
    }
    
    /// <summary>
    /// The default CompanyStore is created once, when the type initializes, so every view left
    /// without a Store shares that same instance.
    /// </summary>
    public static readonly Xamarin.Forms.BindableProperty StoreProperty = 
        Xamarin.Forms.BindableProperty.Create(propertyName:"Store", 
                                              returnType:typeof(TorvaNia.RxWebApi.CompanyStore), 
                                              declaringType:typeof(NewRefillStoreView), 
                                              defaultValue:new TorvaNia.RxWebApi.CompanyStore());


	public NewRefillStoreView () {
		InitializeComponent ();
	}
}
}
