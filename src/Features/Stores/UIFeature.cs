/*
 * Registers the Fluxor state slice named "UI", which starts from a newly constructed UIState with
 * its default values.
 */
using ZenmeLin.Common.Models.Database;
using ZenmeLin.Common.Models.Database.Enums;
using Telerik.Blazor.Components;

namespace ZenmeLin.BlazorWasm.Features.Stores;

public class UIFeature : Fluxor.Feature<UIState>
{
    public override string GetName() => "UI";
    protected override UIState GetInitialState()
    {
        return new UIState();
    }
}
