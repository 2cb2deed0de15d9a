/*
 * Character cursor over a string. Call MoveNext before CharAtIndex, since Index starts at -1; an
 * empty string returns false at once.
 */
using System;

public class StringWalker
	{
		string _s;
		public int Index{ get; set;}


		public StringWalker(string s)
		{
			this._s = s;
			this.Index = -1;
		}

		public bool MoveNext()
		{
			if (Index == _s.Length - 1)
			{
				return false;
			}
			else
			{
				Index++;
				return true;
			}
		}

		public char CharAtIndex()
		{
			return _s[Index];
		}
	}
