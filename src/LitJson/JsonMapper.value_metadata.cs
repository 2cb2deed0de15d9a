/*
 * Describes one mapped member: its reflection info, whether it is a field, and its type.
 */
using System;
using System.Reflection;

namespace LitJson
{
	internal struct PropertyMetadata {
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}
