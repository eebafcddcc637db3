namespace ZenmeLin.BlazorWasm.Features.Frontend.Wrap { }
