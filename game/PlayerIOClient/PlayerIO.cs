/*
 * Holds the two settings the web-API client reads globally and builds an HTTP channel from them.
 * The endpoint is read each time GetChannel runs, so it must be set before that call. The same
 * file defines the result callback delegate, the numeric error codes and the two error types that
 * failed calls deliver.
 */
using System;
using PlayerIOClient.Internal;
using UnityEngine;

namespace PlayerIOClient {
	/// <summary>
	/// Entry point of the client. UnityInit names the behaviour that runs the web-API calls as
	/// coroutines; ApiEndpoint is the web API's address, with no default.
	/// </summary>
	public static class PlayerIO {
		public static string ApiEndpoint;
		internal static MonoBehaviour owner;

		public static void UnityInit(MonoBehaviour behaviour) {
			owner = behaviour;
		}

		internal static PlayerIOService GetChannel() {
			// Each call makes a new channel holding the ApiEndpoint of that moment, so changing
			// ApiEndpoint later does not move channels that already exist.
			return new PlayerIOService.HttpChannel(ApiEndpoint);
		}
	}

	public delegate void Callback<T>(T value);

	public enum ErrorCode {
		GeneralError = 0,
		UnsupportedMethod = 1,
		InvalidArgument = 2,
		NotAuthenticated = 3,
		UnknownRoom = 4,
		RoomAlreadyExists = 5,
		UnknownObject = 6,
		StaleVersion = 7,
	}

	public class PlayerIOError : Exception {
		public readonly ErrorCode ErrorCode;

		public PlayerIOError(ErrorCode errorCode, string message) : base(message) {
			this.ErrorCode = errorCode;
		}
	}

	public class PlayerIORegistrationError : PlayerIOError {
		public readonly string UsernameError;
		public readonly string PasswordError;
		public readonly string EmailError;
		public readonly string CaptchaError;

		public PlayerIORegistrationError(ErrorCode errorCode, string message, string usernameError, string passwordError, string emailError, string captchaError) : base(errorCode, message) {
			this.UsernameError = usernameError;
			this.PasswordError = passwordError;
			this.EmailError = emailError;
			this.CaptchaError = captchaError;
		}
	}
}
