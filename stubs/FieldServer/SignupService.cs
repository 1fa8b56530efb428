// Stand-in for FreeBIM's sign-up service (a sign-in service, not rebuilt): takes the sign-up form
// and keeps each new e-mail; an e-mail of a seeded user or of an earlier sign-up is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace FieldServer
{
	public class SignupService
	{
		readonly Store _store;

		public SignupService(Store store)
		{
			_store = store;
		}

		/// <summary>
		/// 201 with the form kept, or 403 with the reason under message.error; the app reads the
		/// outcome from the body's statusCode.
		/// </summary>
		public IResult Handle(IFormCollection form)
		{
			var email = form["email"].ToString().Trim();
			bool Taken(string other) => string.Equals(other?.Trim(), email, StringComparison.OrdinalIgnoreCase);
			lock (_store.FreeBimLock)
			{
				if (_store.Users.Any(u => Taken(u.Email)) || _store.FreeBimSignups.Any(s => Taken(s.GetValueOrDefault("email"))))
					return Results.Json(new { statusCode = 403, message = new { error = new { email = "an account with this e-mail address already exists" } } }, statusCode: 403);
				_store.FreeBimSignups.Add(form.ToDictionary(field => field.Key, field => field.Value.ToString()));
				return Results.Json(new { statusCode = 201 }, statusCode: 201);
			}
		}
	}
}
