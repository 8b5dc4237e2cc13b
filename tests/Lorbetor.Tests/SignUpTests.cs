/*
 * Drives the props level's e-mail sign-up through its child controls and checks what it leaves on
 * disk: a sign-up CSV and one folder per outcome under a "LorbetorCo Sign Ups" documents folder.
 * Each test instance points HOME at a fresh data root and restores it in Dispose, so the files
 * land in a folder of the test's own.
 */
using System;
using System.IO;
using Lorbetor.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The e-mail sign-up of the props level (host/Scenes.Props.cs), writing into the player's documents (a folder of the test's own).</summary>
	public class SignUpTests : IDisposable
	{
		/// <summary>
		/// Read when the instance is built, before the constructor body changes HOME. If HOME was
		/// unset this is null, and setting null in Dispose removes the variable again.
		/// </summary>
		private readonly string m_Home = Environment.GetEnvironmentVariable("HOME");
		private readonly string m_Documents;

		public SignUpTests()
		{
			string home = GameRun.NewDataRoot();
			Environment.SetEnvironmentVariable("HOME", home);
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			m_Documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LorbetorCo Sign Ups");
			// Checks that the documents folder resolved from the new HOME lies inside it, so a
			// wrong lookup stops the test before anything is written.
			Assert.StartsWith(home, m_Documents);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("HOME", m_Home);
		}

		static private EmailSignUpUI ShowSignUp()
		{
			PropsRun.Open();
			// The true argument lets the search find the sign-up while its object is still
			// inactive.
			EmailSignUpUI signUp = UnityEngine.Object.FindObjectOfType<EmailSignUpUI>(true);
			signUp.Show(null, null, null);
			StandIn.Step(5);
			return signUp;
		}

		static private T Part<T>(EmailSignUpUI inSignUp, string inName) where T : Component
		{
			return inSignUp.transform.Find(inName).GetComponent<T>();
		}

		[Fact]
		public void SentSignUpWritesItsRecordAndResetsTheApp()
		{
			EmailSignUpUI signUp = ShowSignUp();
			Part<KeyboardField>(signUp, "Email").text = "ada@example.com";
			ChallengeRun.Click(Part<Toggle>(signUp, "Subscribe"));

			ChallengeRun.Click(Part<Button>(signUp, "Send"));

			// The whole file must match exactly: a header and one row, with no trailing newline.
			Assert.Equal("email,subscribe\nada@example.com,False", File.ReadAllText(Path.Combine(m_Documents, "SignUps.csv")));
			Assert.True(Directory.Exists(Path.Combine(m_Documents, "Send", "ada@example.com", "Bistro 1")));
			GameRun.StepUntil(Game.AtMainMenu);
		}

		[Fact]
		public void InvalidEmailIsRefusedAndCancelRecordsNoEmail()
		{
			EmailSignUpUI signUp = ShowSignUp();
			KeyboardField email = Part<KeyboardField>(signUp, "Email");
			GameObject invalid = signUp.transform.Find("InvalidEmail").gameObject;

			email.text = "ada@example";
			Assert.True(invalid.activeSelf);
			ChallengeRun.Click(Part<Button>(signUp, "Send"));
			// A refused Send does not create even the documents folder.
			Assert.False(Directory.Exists(m_Documents));

			email.text = "ada@example.com";
			Assert.False(invalid.activeSelf);
			ChallengeRun.Click(Part<Button>(signUp, "Cancel"));
			Assert.False(File.Exists(Path.Combine(m_Documents, "SignUps.csv")));
			Assert.True(Directory.Exists(Path.Combine(m_Documents, "DoNotSend", "Unknown Player", "Bistro 1")));
		}
	}
}
