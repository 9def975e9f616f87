using System;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;

namespace KitchenRivals.Cloud
{
    /// <summary>
    /// The anonymous identity behind the cloud features. Sign-in is silent and needs no input from the
    /// player. Every entry point checks this first so the game keeps running on the local save when the
    /// service cannot be reached.
    /// </summary>
    public static class CloudIdentity
    {
        const string EnvironmentName = "production";

        /// <summary>
        /// Null until the first entry point runs, and reset to null after a failed handshake so the
        /// next caller starts a fresh attempt.
        /// </summary>
        static Task<bool> handshake;

        /// <summary>True once the player has a confirmed cloud identity this session.</summary>
        public static bool IsReady =>
            handshake != null && handshake.IsCompletedSuccessfully && handshake.Result;

        /// <summary>The anonymous id for this install, or null when nobody is signed in.</summary>
        public static string PlayerId
        {
            get
            {
                // The service instance can throw before initialisation has run, so any failure
                // reads as nobody signed in.
                try
                {
                    return AuthenticationService.Instance != null && AuthenticationService.Instance.IsSignedIn
                        ? AuthenticationService.Instance.PlayerId
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Brings the identity online, signing in anonymously the first time the install is seen.
        /// Safe to call from any number of places: the work runs once and every caller shares the result.
        /// Returns false when the service cannot be reached, in which case the caller keeps the local save.
        /// </summary>
        public static Task<bool> EnsureAsync()
        {
            // Not thread-safe, but Unity callers run on the main thread, so two callers never race
            // to start separate handshakes.
            var attempt = handshake ?? HandshakeAsync();
            // A handshake that failed before it first suspended ran its catch before this line, so
            // it is not cached here either and the next caller retries.
            handshake = attempt.IsCompletedSuccessfully && !attempt.Result ? null : attempt;
            return attempt;
        }

        /// <summary>
        /// Same handshake with a deadline, for the splash screen: the player must never be held up by a
        /// slow connection. A timed-out handshake keeps running in the background, so later callers still
        /// get the identity once it lands.
        /// </summary>
        public static async Task<bool> EnsureAsync(TimeSpan timeout)
        {
            var pending = EnsureAsync();
            // The delay is never cancelled; it just finishes unobserved after the handshake wins.
            var finished = await Task.WhenAny(pending, Task.Delay(timeout));
            // A timeout returns false without touching the shared task, so the sign-in can still
            // complete for later callers.
            return finished == pending && pending.IsCompletedSuccessfully && pending.Result;
        }

        static async Task<bool> HandshakeAsync()
        {
            try
            {
                var options = new InitializationOptions().SetEnvironmentName(EnvironmentName);
                await UnityServices.InitializeAsync(options);

                // A session cached from an earlier launch may already be signed in, and signing in
                // again on top of it would fail.
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();
                }

                return true;
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"[CLOUD] Sign-in failed, running on the local save only: {exception.Message}");
                // Only cleared on failure; a successful task stays cached for the rest of the
                // session.
                handshake = null; // leave the door open for a retry on the next entry point
                return false;
            }
        }

        /// <summary>
        /// The handshake is a static task, so it would otherwise survive entering play mode without a
        /// domain reload and point every caller at a finished object.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() => handshake = null;
    }
}
