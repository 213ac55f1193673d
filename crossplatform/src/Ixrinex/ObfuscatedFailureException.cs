/*
 * Defines an exception holding an integer code, whose message joins that code, a caller's message
 * and the inner exception's message when there is one.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ixrinex
{
	class ObfuscatedFailureException : Exception
	{
		private int _code;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ObfuscatedFailureException(
			int code,
			string message,
			Exception inner
		) : base(
			"An error occurred with code " +
			code +
			". " +
			message +
			" " +
			FormatDetails(inner),
			inner
		)
		{
			_code = code;
		}

		internal int Code
		{
			get
			{
				return _code;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string FormatDetails(Exception inner)
		{
			// A null inner exception, or one with a null or empty message, adds nothing, so code 5
			// with message "Bad." gives "An error occurred with code 5. Bad. " with a trailing
			// space.
			if (inner == null
				|| inner.Message == null
				|| inner.Message.Length == 0
			)
			{
				return "";
			}

			return "Error details: " + inner.Message;
		}
	}
}
