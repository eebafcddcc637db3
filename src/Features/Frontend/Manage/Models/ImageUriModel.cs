/*
 * Form model holding an image URI, validated to be at most 512 characters and empty by default.
 */
using System.ComponentModel.DataAnnotations;

namespace ZenmeLin.BlazorWasm.Features.Frontend.Manage.Models;

public class ImageUriModel
{
	[StringLength(512, ErrorMessage = "The maximum length for this field is 512 characters")]
	public string ImageUri { get; set; } = "";
}
