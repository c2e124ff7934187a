/*
 * Static wrappers over functions exported from AudioController.dll for background music and sound
 * effects. Every public method first checks Settings.Instance.UseAudio. When audio is off, the
 * native library is not called: bool methods return true, PlaySE returns -1, and the volume and
 * position getters return 0. When audio is on, each call passes its arguments through unchanged
 * and returns the native result. String arguments are marshalled as ANSI C strings. Because
 * P/Invoke binds each import on its first call, the DLL is not needed while audio stays off.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Dorrilin.Historica;

namespace Dorrilin.audio {
	public class AudioController {
		/// <summary>
		/// Every import below names this file; EntryPoint gives the exported name, which differs
		/// from the C# method name.
		/// </summary>
		private const string DLL = "AudioController.dll";


		/// <summary>
		/// SuppressUnmanagedCodeSecurity skips the code access security stack walk on each native
		/// call.
		/// </summary>
		[DllImport(DLL, EntryPoint = "Audio_Init")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _Init(IntPtr handle);

		[DllImport(DLL, EntryPoint = "Audio_Finalize")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _Finalize();

		[DllImport(DLL, EntryPoint = "Audio_Reset")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _Reset();

		[DllImport(DLL, EntryPoint = "Audio_SetMasterSEvolume")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _SetMasterSEvolume(float volume);

		[DllImport(DLL, EntryPoint = "Audio_SetMasterBGMvolume")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _SetMasterBGMvolume(float volume);
		
		//-------- BGM --------
		[DllImport(DLL, EntryPoint = "Audio_LoadBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _LoadBGM([MarshalAs(UnmanagedType.LPStr)]string bgmName, [MarshalAs(UnmanagedType.LPStr)]string bgmFile, int loopStart, int loopEnd);
		
		[DllImport(DLL, EntryPoint = "Audio_PlayBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _PlayBGM([MarshalAs(UnmanagedType.LPStr)]string bgmName, float volume);

		[DllImport(DLL, EntryPoint = "Audio_StopBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _StopBGM();

		[DllImport(DLL, EntryPoint = "Audio_PauseBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _PauseBGM();

		[DllImport(DLL, EntryPoint = "Audio_ResumeBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _ResumeBGM();

		[DllImport(DLL, EntryPoint = "Audio_MainLoop")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _MainLoop();

		[DllImport(DLL, EntryPoint = "Audio_SetBGMVolume")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _SetBGMvolume(float volume);

		[DllImport(DLL, EntryPoint = "Audio_SetBGMLoop")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _SetBGMloop([MarshalAs(UnmanagedType.LPStr)]string bgmName, int loopStart, int loopEnd);

		[DllImport(DLL, EntryPoint = "Audio_GetBGMVolume")]
		[SuppressUnmanagedCodeSecurity]
		private extern static float _GetBGMvolume();

		[DllImport(DLL, EntryPoint = "Audio_FadeBGM")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _FadeBGM(int fadeSpan, float toVolume);

		[DllImport(DLL, EntryPoint = "Audio_GetBGMPosition")]
		[SuppressUnmanagedCodeSecurity]
		private extern static int _GetBGMposition();

		//-------- SE --------
		[DllImport(DLL, EntryPoint = "Audio_LoadSE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _LoadSE([MarshalAs(UnmanagedType.LPStr)]string seFile, [MarshalAs(UnmanagedType.LPStr)]string seRootDir);

		/// <summary>
		/// The returned int is the handle that StopSE, PauseSE, ResumeSE, SetSEvolume and FadeSE
		/// take.
		/// </summary>
		[DllImport(DLL, EntryPoint = "Audio_PlaySE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static int _PlaySE([MarshalAs(UnmanagedType.LPStr)]string SeName, float fVolume);

		[DllImport(DLL, EntryPoint = "Audio_StopSE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _StopSE(int id);

		[DllImport(DLL, EntryPoint = "Audio_PauseSE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _PauseSE(int id);

		[DllImport(DLL, EntryPoint = "Audio_ResumeSE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _ResumeSE(int id);

		[DllImport(DLL, EntryPoint = "Audio_SetSEVolume")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _SetSEvolume(int id, float volume);

		[DllImport(DLL, EntryPoint = "Audio_FadeSE")]
		[SuppressUnmanagedCodeSecurity]
		private extern static bool _FadeSE(int id, int fadeSpan, float volume);

		[DllImport(DLL, EntryPoint = "Audio_SetBGMStartPosition")]
		[SuppressUnmanagedCodeSecurity]
		private extern static void _SetBGMstartPosition([MarshalAs(UnmanagedType.LPStr)]string bgmName, int position);
		

		//Wrapper Function
		public static bool Init(IntPtr handle) {
			// The handle goes straight to Audio_Init; with audio off, this reports success without
			// using it.
			if (!Settings.Instance.UseAudio) return true;
			return _Init(handle);
		}
		
		public static bool Finalize() {
			if (!Settings.Instance.UseAudio) return true;
			return _Finalize();
		}

		public static void Reset(){
			if (!Settings.Instance.UseAudio) return;
			_Reset();
		}

		public static void SetMasterSEvolume(float volume) {
			if (!Settings.Instance.UseAudio) return;
			_SetMasterSEvolume(volume);
		}
		public static void SetMasterBGMvolume(float volume) {
			if (!Settings.Instance.UseAudio) return;
			_SetMasterBGMvolume(volume);
		}

		//-------- BGM --------
		public static bool LoadBGM(string bgmName, string bgmFile, int loopStart, int loopEnd) {
			// bgmName is the key that PlayBGM, SetBGMloop and SetBGMstartPosition later use to
			// find the track.
			if (!Settings.Instance.UseAudio) return true;
			return _LoadBGM(bgmName, bgmFile, loopStart, loopEnd);
		}
		/// <summary>
		/// Volume defaults to 100 when omitted, the same default PlaySE uses.
		/// </summary>
		public static bool PlayBGM(string bgmName, float volume = 100) {
			if (!Settings.Instance.UseAudio) return true;
			return _PlayBGM(bgmName, volume);
		}
		public static bool StopBGM() {
			if (!Settings.Instance.UseAudio) return true;
			return _StopBGM();
		}
		public static bool PauseBGM() {
			if (!Settings.Instance.UseAudio) return true;
			return _PauseBGM();
		}
		public static bool ResumeBGM() {
			if (!Settings.Instance.UseAudio) return true;
			return _ResumeBGM();
		}
		public static bool MainLoop() {
			if (!Settings.Instance.UseAudio) return true;
			return _MainLoop();
		}
		public static void SetBGMvolume(float volume) {
			if (!Settings.Instance.UseAudio) return;
			_SetBGMvolume(volume);
		}
		public static void SetBGMloop(string bgmName, int loopStart, int loopEnd) {
			if (!Settings.Instance.UseAudio) return;
			_SetBGMloop(bgmName, loopStart, loopEnd);
		}
		public static float GetBGMvolume() {
			// With audio off this returns 0, which callers cannot tell apart from a silent track.
			if (!Settings.Instance.UseAudio) return 0;
			return _GetBGMvolume();
		}
		public static bool FadeBGM(int fadeSpan, float toVolume) {
			if (!Settings.Instance.UseAudio) return true;
			return _FadeBGM(fadeSpan, toVolume);
		}
		public static int GetBGMposition() {
			// With audio off this returns 0, the same as a track at its start.
			if (!Settings.Instance.UseAudio) return 0;
			return _GetBGMposition();
		}

		//-------- SE --------
		public static bool LoadSE(string seFile, string seRootDir) {
			if (!Settings.Instance.UseAudio) return true;
			return _LoadSE(seFile, seRootDir);
		}
		public static int PlaySE(string SeName, float fVolume = 100) {
			// With audio off this returns -1, and the SE controls given that id also return before
			// reaching the library.
			if (!Settings.Instance.UseAudio) return -1;
			return _PlaySE(SeName, fVolume);
		}
		public static bool StopSE(int id) {
			if (!Settings.Instance.UseAudio) return true;
			return _StopSE(id);
		}
		public static bool PauseSE(int id) {
			if (!Settings.Instance.UseAudio) return true;
			return _PauseSE(id);
		}
		public static bool ResumeSE(int id) {
			if (!Settings.Instance.UseAudio) return true;
			return _ResumeSE(id);
		}
		public static bool SetSEvolume(int id, float volume) {
			if (!Settings.Instance.UseAudio) return true;
			return _SetSEvolume(id, volume);
		}
		public static bool FadeSE(int id, int fadeSpan, float volume) {
			if (!Settings.Instance.UseAudio) return true;
			return _FadeSE(id, fadeSpan, volume);
		}
		public static void SetBGMstartPosition(string bgmName, int position) {
			if (!Settings.Instance.UseAudio) return;
			_SetBGMstartPosition(bgmName, position);
		}


	}
}
