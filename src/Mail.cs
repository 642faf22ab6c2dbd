using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;

/// <summary>Sends one mail with its attachments through an SMTP server.</summary>
internal sealed class SmtpMailSender
{
    public string Host;
    public int Port;
    public string FromAddress;
    public string FromName;
    public bool UseAuthentication;
    public string UserName;
    public string Password;
    /// <summary>True for a TLS connection.</summary>
    public bool EnableSsl;
    public bool ValidateCertificates;
    /// <summary>Addresses separated by ';' or ','.</summary>
    public string Recipients;
    public string Subject;
    public string Body;
    /// <summary>File paths separated by ';'.</summary>
    public string Attachments;
    public string StatusMessage;

    public bool SendMessage()
    {
        try
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(Host, Port))
            {
                message.From = new MailAddress(FromAddress, FromName);
                foreach (string address in (Recipients ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    message.To.Add(address.Trim());
                message.Subject = Subject;
                message.Body = Body;
                foreach (string file in (Attachments ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    message.Attachments.Add(new Attachment(file));
                client.EnableSsl = EnableSsl;
                if (UseAuthentication) client.Credentials = new NetworkCredential(UserName, Password);
                ServicePointManager.ServerCertificateValidationCallback = ValidateCertificates ? null : (RemoteCertificateValidationCallback)((s, c, ch, e) => true);
                client.Send(message);
            }
            StatusMessage = string.Empty;
            return true;
        }
        catch (Exception ex) when (ex is SmtpException || ex is FormatException || ex is ArgumentException || ex is InvalidOperationException || ex is System.IO.IOException)
        {
            StatusMessage = ex.Message;
            return false;
        }
    }
}

/// <summary>A mail for the external mail program, written as an INI file that it reads.</summary>
internal sealed class IniEntry
{
    public string To;
    public string Subject;
    public string Body;
    public string Attachment;

    public void SaveToFile(string path)
    {
        IniFile file = new IniFile(path);
        file.WriteString("Mail", "To", To);
        file.WriteString("Mail", "Subject", Subject);
        file.WriteString("Mail", "Body", Body);
        file.WriteString("Mail", "Attachment", Attachment);
    }
}
