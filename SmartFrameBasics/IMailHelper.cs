/*
 * A mail contract that adds To recipients, sends a subject, a body and a list of attachment
 * strings, and raises System.Net.Mail's SendCompleted event.
 */
using System.Net.Mail;
using System.Collections.Generic;
using System.Security.Policy;

namespace SmartFrame.Basic
{
    public interface IMailHelper
    {
        event SendCompletedEventHandler SendCompleted;

        bool AddRecipientTo(string email);
        string Send(string subject, string body, List<string> attachements);
    }
}
