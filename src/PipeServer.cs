/*
 * Runs a named-pipe server that accepts one client at a time, reads that client's whole message as
 * text and hands it to the constructor's callback, repeating while the shared
 * GlobalVariables.IsListening flag stays true.
 */
using System.IO;
using System.IO.Pipes;
using Solviren.App.Desktop.Services.Models;

namespace Solviren.App.Desktop;

public class PipeServer
{
    private const string PipeName = "MyNamedPipe";
    private readonly Action<string> _messageHandler;

    public PipeServer(Action<string> messageHandler)
    {
        _messageHandler = messageHandler;
    }

    public async Task StartListening()
    {
        // The flag is checked only between connections, so clearing it does not end a wait that is
        // already under way.
        while (GlobalVariables.IsListening)
        {
            using var pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            await pipeServer.WaitForConnectionAsync();

            using var reader = new StreamReader(pipeServer);
            // ReadToEndAsync finishes only when the client closes its end.
            var message = await reader.ReadToEndAsync();
            _messageHandler(message);
        }
    }
}
