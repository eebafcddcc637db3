namespace ZenmeLin.BlazorWasm.Features.Frontend { }
