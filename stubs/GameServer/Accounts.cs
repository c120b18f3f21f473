// Stand-in for the game's server (stubs/GameServer): player accounts, kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTo.Transport;

namespace GameServer
{
	/// <summary>
	/// One registered player (or a LAN guest, which has no e-mail and no password).
	/// </summary>
	public class Account
	{
		public Guid Guid = Guid.NewGuid();
		public string Email;
		public byte[] PasswordHash;
		public string BoatName;
		public string Nationality;
		public bool IsSubscribed;
	}

	/// <summary>
	/// Accounts by e-mail and sign-in tokens; the password is known only as the SHA-512 hash the
	/// client sends. Callers hold the server lock.
	/// </summary>
	public class Accounts
	{
		private readonly Dictionary<string, Account> byEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Account> byToken = new Dictionary<string, Account>();

		/// <summary>A new account, unless its e-mail or boat name is taken.</summary>
		public UserProfileError Register(RegisterRequest r)
		{
			if (string.IsNullOrWhiteSpace(r.Email) || byEmail.ContainsKey(r.Email))
				return UserProfileError.EmailAlreadyExists;
			if (BoatNameTaken(r.BoatName, null))
				return UserProfileError.BoatNameAlreadyExists;
			byEmail[r.Email] = new Account
			{
				Email = r.Email, PasswordHash = r.PasswordHash, BoatName = r.BoatName,
				Nationality = r.Nationality, IsSubscribed = r.IsSubscribed
			};
			return UserProfileError.NoError;
		}

		/// <summary>Returns a new token, or null when the login or the password hash is wrong.</summary>
		public string SignIn(string login, byte[] passwordHash, out Account account)
		{
			if (login != null && byEmail.TryGetValue(login, out account) && SameHash(account.PasswordHash, passwordHash))
				return NewToken(account);
			account = null;
			return null;
		}

		/// <summary>A LAN guest: an account that lives as long as its token.</summary>
		public string SignInGuest(string nick, out Account account)
		{
			account = new Account { BoatName = nick };
			return NewToken(account);
		}

		/// <summary>The account a token was given to, or null.</summary>
		public Account FromToken(string token)
		{
			Account account;
			return token != null && byToken.TryGetValue(token, out account) ? account : null;
		}

		/// <summary>The token stops being valid.</summary>
		public void SignOut(string token)
		{
			if (token != null) byToken.Remove(token);
		}

		/// <summary>Changes the account's profile, unless the new e-mail or boat name is another's.</summary>
		public UserProfileError Update(Account a, UpdateProfileRequest r)
		{
			Account other;
			if (string.IsNullOrWhiteSpace(r.Email) || (byEmail.TryGetValue(r.Email, out other) && other != a))
				return UserProfileError.EmailAlreadyExists;
			if (BoatNameTaken(r.BoatName, a))
				return UserProfileError.BoatNameAlreadyExists;
			if (a.Email != null) byEmail.Remove(a.Email);
			a.Email = r.Email;
			byEmail[a.Email] = a;
			a.BoatName = r.BoatName;
			a.Nationality = r.Nationality;
			a.IsSubscribed = r.IsSubscribed;
			return UserProfileError.NoError;
		}

		/// <summary>True when the old hash matches the account's.</summary>
		public bool ChangePassword(Account a, ChangePasswordRequest r)
		{
			if (a == null || a.PasswordHash == null || !SameHash(a.PasswordHash, r.OldPasswordHash) || r.NewPasswordHash == null)
				return false;
			a.PasswordHash = r.NewPasswordHash;
			return true;
		}

		private bool BoatNameTaken(string boatName, Account except)
		{
			return !string.IsNullOrWhiteSpace(boatName) && byEmail.Values.Any(a => a != except &&
				string.Equals(a.BoatName, boatName, StringComparison.OrdinalIgnoreCase));
		}

		private string NewToken(Account account)
		{
			string token = Guid.NewGuid().ToString("N");
			byToken[token] = account;
			return token;
		}

		private static bool SameHash(byte[] a, byte[] b)
		{
			return a != null && b != null && a.SequenceEqual(b);
		}
	}
}
