using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using OBRIVIA.priveNix;
using Xunit;

namespace dalneTro.Tests
{
    // The report exporter (012_priveNix, built as Obrivia.Crystal) is started with this process's id
    // as the backend's; the test then talks to it over the pipe the way 024's Report.GetReport does.
    public class Part012_priveNix
    {
        [Fact]
        public void ExporterAnswersAGoodRequestWithTheReportAndABadOneWithAnError()
        {
            string report = Path.GetTempFileName();
            Process exporter = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Obrivia.Crystal.dll"), Environment.ProcessId.ToString() }
            });
            try
            {
                var good = Send(new JSONCrystalReportDocument { ReportPath = report, ConnString = "Data Source=127.0.0.1;Initial Catalog=obrivia;User Id=u;Password=p", ReportMode = ReportMode.eReportModes.PDF });
                Assert.Equal("OK", good.Answer);
                Assert.Contains("no Crystal Reports engine rendered", Encoding.UTF8.GetString(good.Data));

                var bad = Send(new JSONCrystalReportDocument { ReportPath = report + ".missing", ReportMode = ReportMode.eReportModes.PDF });
                Assert.StartsWith("ERROR", bad.Answer);
            }
            finally
            {
                exporter.Kill();
                exporter.WaitForExit();
                File.Delete(report);
            }
        }

        private static (string Answer, byte[] Data) Send(JSONCrystalReportDocument request)
        {
            string pipeName = "Obrivia" + Environment.ProcessId;
            for (int attempt = 1; ; attempt++)
            {
                using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                pipe.Connect(30000);
                string token;
                try
                {
                    token = Encoding.Unicode.GetString(Read(pipe));
                }
                catch (IOException) when (attempt < 10)
                {
                    // On Linux a connection can land on the pipe instance that is closing after the
                    // previous request; the exporter opens a new one straight after.
                    Thread.Sleep(200);
                    continue;
                }
                Assert.Equal(pipeName, token);

                byte[] json = Encoding.Unicode.GetBytes(System.Text.Json.JsonSerializer.Serialize(request));
                pipe.Write(BitConverter.GetBytes(json.Length));
                pipe.Write(json);

                string answer = Encoding.Unicode.GetString(Read(pipe));
                return (answer, answer == "OK" ? Read(pipe) : null);
            }
        }

        // The pipe's framing: a 4-byte length, then the bytes (strings in UTF-16).
        private static byte[] Read(Stream pipe)
        {
            byte[] length = new byte[4];
            pipe.ReadExactly(length);
            byte[] data = new byte[BitConverter.ToInt32(length)];
            pipe.ReadExactly(data);
            return data;
        }
    }
}
