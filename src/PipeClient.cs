/*
 * Sends one text message to a named pipe server on the local machine, then disconnects.
 */
using System.IO;
using System.IO.Pipes;

namespace Solviren.App.Desktop
{
    public class PipeClient
    {
        private const string PipeName = "MyNamedPipe";

        public async Task SendMessage(string message)
        {
            using var pipeClient = new NamedPipeClientStream(
                ".",
                PipeName,
                PipeDirection.Out,
                PipeOptions.Asynchronous);

            // Waits with no timeout until a server is listening on the pipe.
            await pipeClient.ConnectAsync();
            using var writer = new StreamWriter(pipeClient);
            await writer.WriteAsync(message);
            // StreamWriter buffers, so flushing pushes the text into the pipe.
            await writer.FlushAsync();
        }
    }
}
