/*
 * Adds a retry loop to security access at the SELDATRO programming seed level. For an SMTC request
 * at that level, each attempt starts a programming session without keep-alive, waits the request's
 * Delay, then asks the base executor for security access. The first successful response is
 * returned. Exceptions are swallowed until the last attempt, whose exception reaches the caller.
 * Every other request goes straight to the base implementation.
 */
using SmartFrame.Basic.Protocol.UDS.SELDATRO;
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class SELDATRORequestExecutor : UDSRequestExceutor
    {
        public SELDATRORequestExecutor(IUDSFactory factory)
            : base(factory)
        {
        }

        public override ISFCommandUDSResponse AccessSecurityLevel(SFCommandUDSRequestAccessSecurityLevel sfRequest)
        {
            if (sfRequest is SMTCSFCommandUDSRequestAccessSecurityLevel && sfRequest.SecurityLevel == SecurityAccessTypes.SELDATROProgrammingRequestSeed)
            {
                var r = sfRequest as SMTCSFCommandUDSRequestAccessSecurityLevel;

                for (var attempt = 0; attempt < r.MaxAttempts; attempt++)
                {
                    // Cancelling this target address ends the loop early. The caller then gets the
                    // same failure response as when all attempts are used up.
                    if (IsRequestCanceled[sfRequest.TargetAddress])
                        break;

                    RaiseStatusMessage(string.Format("Requesting Programming Session and Security Access. Attempt: {0}", attempt + 1));

                    try
                    {
                        var pUDSRequestSession = new SFCommandUDSRequestDiagnosticSessionControl();
                        pUDSRequestSession.KeepSessionAlive = false;
                        pUDSRequestSession.SessionType = DiagnosticSessionTypes.ProgrammingSession;
                        Helper.CopyAddressing(r, pUDSRequestSession);
                        StartDiagnosticSession(pUDSRequestSession);

                        Helper.DoDelay(r.Delay);
                    }
                    catch (Exception) when (attempt < r.MaxAttempts - 1)
                    {
                        // Erste negative Antwort, ignorieren, weiter gehts!
                        Helper.DoDelay(r.Delay);
                        // A failed session start skips security access for this attempt.
                        continue;
                    }

                    try
                    {
                        // A response of another type, or one with Success false, falls through to
                        // the delay and the next attempt.
                        var response = base.AccessSecurityLevel(r) as SFCommandUDSResponseSuccess;
                        if (response?.Success == true)
                        {
                            return response;
                        }
                    }
                    catch (Exception) when (attempt < r.MaxAttempts - 1)
                    {
                        // Erste negative Antwort, ignorieren, weiter gehts!
                    }

                    Helper.DoDelay(r.Delay);
                }
                // This is also reached at once when MaxAttempts is 0 or less, because the loop
                // body never runs.
                return new SFCommandUDSResponseSuccess(sfRequest) { Success = false, Message = "Could not get Security Access. Maximum number of attempts exeeded." };
            }

            return base.AccessSecurityLevel(sfRequest);
        }
    }
}
