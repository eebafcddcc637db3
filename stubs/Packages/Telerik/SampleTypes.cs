// Stand-in for Telerik UI for Blazor: the enums only the UI sample page names (barcode type, calendar view, font icons).
namespace Telerik.Blazor.Components
{
    public enum BarcodeType { Upca }
    public enum CalendarView { Month }
    public enum FontIcon { Cart, HomeFill, CardListFill, BackOutline, PaymentFill }
}
