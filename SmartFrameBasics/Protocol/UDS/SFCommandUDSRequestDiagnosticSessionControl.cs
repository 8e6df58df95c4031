/*
 * A command that starts a diagnostic session of SessionType. The SELDATRO executor sets
 * KeepSessionAlive to false for its programming session.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestDiagnosticSessionControl : SFCommandUDSRequestBase
    {
        public DiagnosticSessionTypes SessionType { get; set; }

        public bool KeepSessionAlive { get; set; }

        public override string ToString()
        {
            return "Diagnostic Session";
        }
    }
}
