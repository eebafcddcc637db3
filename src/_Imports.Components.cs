global using ZenmeLin.BlazorWasm.Features.Admin.FaqManagement.Components;
global using ZenmeLin.BlazorWasm.Features.Components;
