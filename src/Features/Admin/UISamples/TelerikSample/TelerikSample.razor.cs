/*
 * Holds the widget values the sample binds, with their starting values, and shows one notification
 * per ThemeColors entry after the first render.
 */
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Admin.UISamples.TelerikSample;

public partial class TelerikSample
{
    private bool CheckboxValue { get; set; }
        
    private int ComboboxValue { get; set; }
        
    private DateTime DatePickerValue { get; set; } = DateTime.UtcNow;
        
    private bool DialogVisible { get; set; }

    /// <summary>
    /// Assigned through a component reference once the markup renders, so it is still null before
    /// that.
    /// </summary>
    private TelerikNotification _notificationRef { get; set; }

    private TelerikNotification NotificationRef => _notificationRef;

    private Category RadioValue { get; set; }
        
    private int SliderValue { get; set; } = 2010;
        
    private int StepperIndex { get; set; } = 2;
        
    private bool SwitchValue { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
        // Runs only after the first render, so that the notification reference is set and the
        // notifications appear only once.
        if (firstRender)
        {
            ShowNotifications();
        }
    }

    private void ShowNotifications()
    {
        foreach(var element in ThemeColors)
        {
            // CloseAfter of 0 keeps each notification open until it is dismissed.
            NotificationRef.Show(new NotificationModel()
            {
                Text = element.Key,
                ThemeColor = element.Value, 
                CloseAfter = 0,
            });
        }
    }
}
