/*
 * Prepares an outgoing mail dialog with a PDF file, recipient, subject, mail type and attachments,
 * and exposes MailSuccess so the caller can read it once the dialog closes.
 */
using MiraLin.Classes;
using System.Collections;
using System.Windows.Forms;

namespace MiraLin
{
	public interface ISendMailForm
	{
		string PDFFile
		{
			get;
			set;
		}

		string SendTo
		{
			get;
			set;

		}

		bool IsNew
		{
			get;
			set;
		}

		bool SaveDocuments
		{
			get;
			set;
		}

		string MailAttachment
		{
			get;
			set;
		}

		bool MailSuccess
		{
			get;
			set;
		}

		eNums.MailType MType
		{
			get;
			set;
		}

		string MTypeNumber
		{
			get;
			set;
		}

		string iSubject
		{
			get;
			set;
		}

		/// <summary>
		/// ArrayList is untyped, so code must cast each attachment entry when it reads it.
		/// </summary>
		ArrayList x_arAttachments
		{
			get;
			set;
		}

		void Show();
		DialogResult ShowDialog();



	}
}
