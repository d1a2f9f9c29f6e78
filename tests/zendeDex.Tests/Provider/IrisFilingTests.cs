using System.Net;
using System.Net.Sockets;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.Forms1099;
using zendeDex.Models.Provider;
using zendeDex.Services.Filing;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Provider;

[Collection("Home")]
public class IrisFilingTests : TempHome
{
    [Fact]
    public async Task A_1099_NEC_filing_goes_to_the_IRIS_intake_and_its_acknowledgment_is_recorded()
    {
        var port = Loopback.FreePort();
        // The sandbox takes the IRIS client id and secret that are stored in the vault below; its
        // token endpoint takes only those.
        var sandbox = new zendeDex.ProviderSandbox.ProviderSandbox("key", "secret", "iris-client", "iris-secret");
        await using var server = sandbox.Create(port);
        await server.StartAsync();
        var iris = $"http://127.0.0.1:{port}/iris";
        // All three IRIS endpoints point at the sandbox on the free loopback port.
        var world = await ProviderWorld.CreateAsync(new ProviderPlatformOptions
        {
            IrisApiEndpoint = iris + "/intake", IrisStatusOrAckEndpoint = iris + "/status", IrisOAuthTokenEndpoint = iris + "/token"
        });
        await world.Vault.SaveProviderPlatformCredentialsAsync(world.Company.Id, new ProviderPlatformCredentials
        {
            IrisA2aClientId = "iris-client", IrisA2aClientSecretEncrypted = world.Vault.EncryptSecret("iris-secret")
        });
        await using (var db = world.CompanyDb.CreateDbContext(world.Company.Id))
        {
            // A contractor paid 1200 in 2025 is the one payee of the tax-year 2025 1099-NEC.
            var vendor = new Vendor { Id = Guid.NewGuid(), Name = "Pat Designs", Tin = "123-45-6789", Address = "9 Elm St, Durham, NC 27701", IsContractor = true };
            db.Vendors.Add(vendor);
            db.Vendor1099Payments.Add(new Vendor1099Payment { Id = Guid.NewGuid(), VendorId = vendor.Id, PayDate = new DateTime(2025, 6, 1), NonEmployeeCompensation = 1200m });
            await db.SaveChangesAsync();
        }

        var result = await world.Platform.Filing.IrisSubmission.GenerateValidateAndSubmitAsync(new IrisXmlBuildRequest
        {
            CompanyId = world.Company.Id, TaxYear = 2025, FormKind = IrisProviderFormKind.Form1099Nec
        });

        Assert.Empty(result.Errors);
        Assert.Equal(ProviderSubmissionStatus.Accepted, result.Status);
        // The receipt id returned to the caller is the key of the sandbox's own record of the
        // submission.
        Assert.Equal("Accepted", sandbox.IrisSubmissions[result.ReceiptId].Status);
        var stored = await world.Platform.Repository.GetFilingSubmissionAsync(world.Company.Id, result.SubmissionId);
        // The stored filing must carry the same status, receipt and form as the result.
        Assert.Equal((ProviderSubmissionStatus.Accepted, result.ReceiptId, ProviderFilingFormType.Form1099Nec), (stored!.Status, stored.TransmissionReceiptId, stored.FormType));
        Assert.Contains("<Status>Accepted</Status>", stored.AcknowledgmentXml);
    }
}
