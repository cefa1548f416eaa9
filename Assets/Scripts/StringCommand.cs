/*
 * Static helpers that measure, truncate and wrap text by display width. Characters in noReduceChar
 * count as 1 unit and every other character counts as 2. In the wrapping methods, a tag running
 * from "<" to ">" is copied through without being counted. They also turn literal "\n" sequences
 * into line breaks before splitting on them.
 */
using UnityEngine;
using System.Collections.Generic;

public class StringCommand : MonoBehaviour 
{
	public static string Limit(string st,int width)
	{
		// Cuts by character count, not display width. A null string throws.
		if (st.Length > width) 
		{
			return st.Substring(0,width);
		}
		return st;
	}

	public static string LimitMultiLine(string st,int width)
	{
		if (st == null)
		{
			return st;
		}

        // Width is given in double-width characters, so the budget in units is twice the value.
        width = width * 2;

        string[] split = st.Replace("\\n", "\n").Split(new char[] { '\n' });
        string result = string.Empty;
		
		string noReduceChar = "0123456789 .,~:-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=()";
		for( int i = 0 ; i < split.Length ; ++i)
		{
			int count = 0;
			var chars = split[i].GetEnumerator();
			while (chars.MoveNext())
			{
				char ch = chars.Current;
				if( string.Compare("<",ch.ToString()) == 0 )
				{
					// The whole tag is copied, up to and including ">" or the end of the line if
					// there is no ">".
					result += ch;
					while (chars.MoveNext())
					{
						result += chars.Current;
						if (string.Compare(">", chars.Current.ToString()) == 0)
						{
							break;
						}
					}
					continue;
				}
				
				int add = 0;
				if (noReduceChar.IndexOf(ch.ToString()) != -1)
				{
					add = 1;
				}
				else
				{
					add = 2;
				}
				// A character that would overflow moves to a new line. For example, with width 3
				// the budget is 6, and "ab漢字c" counts a=1, b=2, 漢=4, 字=6, so c starts a new line
				// and the result is "ab漢字\nc".
				if( count + add > width )
				{
					result = result + "\n" + ch;
					count = add;
				} else
				{
					result += ch;
					count += add;
				}
			}
			if( i + 1 < split.Length )
			{
				result += "\n";
			}
		}
		return result;
    }

	//不會把換行消滅
	public static List<string> LimitMultiLineArray(string st,int width)
	{
        // A null string gives an empty list. Otherwise the last line is always added, so an empty
        // string gives one empty entry.
        List<string> resultArray = new List<string>();

		if (st == null)
		{
			return resultArray;
		}

        width = width * 2;

        string[] split = st.Replace("\\n", "\n").Split(new char[] { '\n' });
        string result = string.Empty;
		
		string noReduceChar = "0123456789 .,~:-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=()";
		for( int i = 0 ; i < split.Length ; ++i)
		{
			int count = 0;
			var chars = split[i].GetEnumerator();
			while (chars.MoveNext())
			{
				char ch = chars.Current;
				if( string.Compare("<",ch.ToString()) == 0 )
				{
					result += ch;
					while (chars.MoveNext())
					{  
						result += chars.Current;
						if (string.Compare(">", chars.Current.ToString()) == 0)
						{
							break;
						}
					}
					continue;
				}
				
				int add = 0;
				if (noReduceChar.IndexOf(ch.ToString()) != -1)
				{
					add = 1;
				}
				else
				{
					add = 2;
				}
				if( count + add > width )
				{
                    // Each wrap closes the current entry; a source line break closes one as well.
                    resultArray.Add(result);
					result = string.Empty + ch;
					count = add;
				} else
				{
					result += ch;
					count += add;
				}
			}
			if( i + 1 < split.Length )
			{
                resultArray.Add(result);
                result = string.Empty;
			}
		}
        resultArray.Add(result);
		return resultArray;
    }

	public static string LimitMultiLine(string st,int width,int line)
	{
		if (st == null)
		{
			return st;
		}

        width = width * 2;

        string[] split = st.Replace("\\n", "\n").Split(new char[] { '\n' });
		int linecount = 0;
        string result = string.Empty;
		
		string noReduceChar = "0123456789 .,~:-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=()";
		for( int i = 0 ; i < split.Length ; ++i)
		{
			int count = 0;
			var chars = split[i].GetEnumerator();
			while (chars.MoveNext())
			{
				char ch = chars.Current;
				if( string.Compare("<",ch.ToString()) == 0 )
				{
					result += ch;
					while (chars.MoveNext())
					{
						result += chars.Current;
						if (string.Compare(">", chars.Current.ToString()) == 0)
						{
							break;
						}
					}
					continue;
				}

				
				int add = 0;
				if (noReduceChar.IndexOf(ch.ToString()) != -1)
				{
					add = 1;
				}
				else
				{
					add = 2;
				}

				if( count + add > width )
				{
					linecount++;
					if( linecount >= line )
					{
						break;
					}
					result = result + "\n" + ch;
					count = add;
				} else
				{
					result += ch;
					count += add;
				}
			}
			linecount++;
			if( linecount >= line)
			{
				break;
			}

           
			if( i + 1 < split.Length )
			{
				result += "\n";
			}
		}
		return result;
    }

	public static int GetLimit(string st)
	{
        // Every character is counted, tag characters included. A null string throws.
        var charA = st.GetEnumerator();
        int count = 0;

		string noReduceChar = "0123456789 .,~:-abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=()";
        while (charA.MoveNext())
		{
			//is match english and other signs, add count = 1 if true
			 if(noReduceChar.IndexOf(charA.Current.ToString())!= -1)count += 1;
			else  count += 2;
        }
        return count;
    }
}
