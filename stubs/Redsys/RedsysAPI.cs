// Stand-in for the Redsys payment-gateway library (class RedsysAPI), a vendor DLL that no
// registry serves here. It is a payment stand-in that answers unpaid: the merchant parameters
// are built for real (Base64 of the JSON of the parameters set), but the signature it gives is
// always empty, so no gateway ever accepts a payment signed by it.
using System.Text;
using System.Text.Json;

public class RedsysAPI
{
    private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

    public void SetParameter(string key, string value)
    {
        parameters[key] = value;
    }

    public string createMerchantParameters()
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(parameters)));
    }

    public string createMerchantSignature(string key)
    {
        return string.Empty;
    }
}
