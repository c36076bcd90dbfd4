/*
 * Gathers the text received for one message and converts between that text and a MESSAGE record.
 * The text is a 39-character header (1 type, 2 command, 2 subcommand, 30 transaction id, a 4-digit
 * block count) followed by blocks. Each block is an 8-digit length and then that many characters
 * of data.
 */
using System;

namespace peltazo.service.net
{
	public sealed class Message
	{
		private string contents;
		
		public string APPEND {
			// null + "ab" yields "ab", so the first append starts the text.
			set { contents += value; }
		}
		
		public string CONTENTS {
			get { return contents; }
		}

		public Message()
		{
			contents = null;
		}

		public Message Clone()
		{
			return (Message)this.MemberwiseClone();
		}
		
		public void Clear()
		{
			contents = null;
		}
		
		/// <summary>
		/// Throws if nothing has been appended yet, since contents starts null. Split treats every
		/// character of eot as a separator, so only the text before the first such character is
		/// kept.
		/// </summary>
		public bool IsEot(string eot)
		{
			bool is_eot = false;

			if(contents.LastIndexOf(eot) > -1) {
				string [] temp = contents.Split(eot.ToCharArray());
				contents = temp[0];
				is_eot = true;
			}
			
			return is_eot;
		}
		
		public MESSAGE Convert(string p)
		{
			return Conversion( p );
		}
		
		public string Convert(MESSAGE p)
		{
			return Conversion( p );
		}
		
		public static MESSAGE Conversion(string p)
		{
			MESSAGE message = new MESSAGE();
			if( p != null && p.Length >= 39)
			{
				HEADER header = new HEADER();
				header.type = p.Substring(0,1);
				header.command = p.Substring(1,2);
				header.subcommand = p.Substring(3,2);
				header.tran_id = p.Substring(5, 30);
				int block_count;
				// Each block needs at least its 8 length digits, so with 16 characters after the
				// header at most 2 blocks are accepted. A bad count returns the MESSAGE as newly
				// built, with no header or body set.
				if( !Int32.TryParse(p.Substring(35,4), out block_count) || block_count < 0 ||
					block_count > (p.Length - 39) / 8 )
				{
					return message;
				}
				header.block_count = block_count;
			
				BODY [] _body = new BODY[header.block_count];
								
				if(header.block_count > 0)
				{
					int offset = 39;
					for(int i=0; i<header.block_count; i++)
					{
						int length;
						// Each length must fit in what is left: "00000003abc" holds one
						// 3-character block, and offset then moves on 11 places.
						if( p.Length - offset < 8 || !Int32.TryParse(p.Substring(offset, 8), out length) ||
							length < 0 || length > p.Length - offset - 8 )
						{
							return message;
						}
						_body[i].length = length;
						_body[i].data = p.Substring(offset + 8, length);					
						offset += 8 + length;
					}
				}
				message.header = header;
				message.body = _body;
			}
		
			return message;
		}

		public static string Conversion(MESSAGE p)
		{
			HEADER header = p.header;
			BODY [] body = p.body;
			string message = header.type + header.command + header.subcommand + header.tran_id + header.block_count.ToString("0000");
			// Returns null when the header fields do not join to exactly 39 characters, for
			// example when the transaction id is shorter than 30.
			if(message.Length != 39) { message = null; }
			else
			{
				if(header.block_count > 0)
				{
					for(int i=0; i<body.Length; i++ )
					{
						message = message + body[i].length.ToString("00000000") + body[i].data;							
					}
				}
			}
			return message;
		}
	}
}
