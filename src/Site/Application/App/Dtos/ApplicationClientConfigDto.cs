/*
 * Shape of the JSON stored in ApplicationClients.Config; the example sets only PlatformAppId.
 */
namespace QuaviNia.XTime.Site.Application.App.Dtos;

public class ApplicationClientConfigDto
{
    public string? PlatformAppId { get; set; }
}
