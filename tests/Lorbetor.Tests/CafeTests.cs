using System.Collections.Generic;
using System.Linq;
using Lorbetor.Scripting;
using TMPro;
using UnityEngine;
using Xunit;

namespace Lorbetor.Tests
{
	/// <summary>The cafe of the props level (host/Scenes.Props.cs): a cup of coffee, a coffee filler and a cream filler.</summary>
	public class CafeTests
	{
		[Fact]
		public void TippedCupSpillsAndFillersFillItMixingTheirColours()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			LiquidSpiller cup = PropsRun.Find<LiquidSpiller>("Cup");
			LiquidFiller coffee = PropsRun.Find<LiquidFiller>("CoffeeFiller");
			LiquidFiller cream = PropsRun.Find<LiquidFiller>("CreamFiller");

			cup.transform.localEulerAngles = new Vector3(0, 0, 120);
			StandIn.Step();
			Assert.True(cup.particlesSpilling.isPlaying);
			Assert.Equal(0.45f, cup.fillPercent, 4);
			GameRun.StepUntil(() => !cup.liquidMaterial.enabled, 30);
			Assert.False(cup.particlesSpilling.isPlaying);

			cup.transform.localEulerAngles = Vector3.zero;
			cup.transform.position = coffee.transform.position;
			StandIn.Step(2);
			Assert.True(cup.liquidMaterial.enabled);
			Assert.True(cup.fillPercent > 0);
			Assert.Equal(coffee.m_FillColor, cup.liquidMaterial.material.GetColor("_Tint"));
			Assert.Equal(cup.liquidMaterial.sharedMaterial.GetFloat("_FillAmount"), cup.Map(cup.fillPercent, cup.minFill, cup.maxFill, 0, 1), 4);

			cup.transform.position = cream.transform.position;
			StandIn.Step(2);
			Assert.Equal((coffee.m_FillColor + cream.m_FillColor) / 2, cup.liquidMaterial.material.GetColor("_Tint"));
			Assert.Equal((coffee.m_TopColor + cream.m_TopColor) / 2, cup.liquidMaterial.material.GetColor("_TopColor"));

			GameRun.StepUntil(() => cup.particlesSplashing.isPlaying, 30);
			Assert.True(cup.fillPercent >= 1);

			PropsRun.SetLive(false);
			Assert.Equal(0.5f, cup.fillPercent);
			Assert.False(cup.particlesSplashing.isPlaying);
		}

		[Fact]
		public void ShakenCupSpillsDownToAFifthAndATippedCupTakesNoFill()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			LiquidSpiller cup = PropsRun.Find<LiquidSpiller>("Cup");
			Rigidbody body = cup.GetComponent<Rigidbody>();

			body.velocity = new Vector3(0, 0, 60);
			StandIn.Step();
			Assert.True(cup.particlesSpilling.isPlaying);
			GameRun.StepUntil(() => !cup.particlesSpilling.isPlaying, 30);
			Assert.Equal(0.2f, cup.fillPercent, 4);
			Assert.True(cup.liquidMaterial.enabled);

			body.velocity = Vector3.zero;
			cup.transform.localEulerAngles = new Vector3(100, 0, 0);
			GameRun.StepUntil(() => cup.fillPercent <= 0, 30);
			LiquidFiller coffee = PropsRun.Find<LiquidFiller>("CoffeeFiller");
			cup.transform.position = coffee.transform.position;
			StandIn.Step(5);
			Assert.True(cup.fillPercent <= 0);
		}

		[Fact]
		public void ShakerShakenUpsideDownPeppersAndTheCupsRuleTurnsItsLiquidToCreamAndFindsTheSecret()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			LiquidSpiller cup = PropsRun.Find<LiquidSpiller>("Cup");
			Renderer coffee = cup.liquidMaterial;
			CondimentShaker shaker = PropsRun.Find<CondimentShaker>("Shaker");
			ParticleSystem pepper = shaker.transform.Find("Pepper").GetComponent<ParticleSystem>();

			shaker.transform.position += Vector3.down * 0.5f;
			StandIn.Step();
			shaker.transform.localEulerAngles = new Vector3(180, 0, 0);
			shaker.transform.position += Vector3.up * 0.5f;
			StandIn.Step();

			Assert.True(pepper.isPlaying);
			Assert.Equal("CreamLiquid", cup.liquidMaterial.name);
			// the cup's rule finds the secret cup; the objectives manager has the progression save it
			Assert.True(PropsRun.Find<RSBoolObjective>("SecretCup").IsComplete());
			Assert.Contains(Saved(), (o) => o.secret && o.IsComplete);

			PropsRun.SetLive(false);
			Assert.Same(coffee, cup.liquidMaterial);
		}

		/// <summary>The props level's objectives as the progression saved them, under the test levels' campaign.</summary>
		static private IEnumerable<Progression.ObjectiveProgressData> Saved()
		{
			IEnumerable<Progression.ObjectiveProgressData> saved;
			ProgressionManager.I.data.GetObjectiveData(Resources.Load<Campaign>("Progression/TestCampaign").id, Resources.Load<ChallengeMetadata>("Challenges/Props").id, out saved);
			return saved;
		}

		[Fact]
		public void EspressoValveTurnedCountsItsTurnsTintsTheEspressoAndCompletesTheMainObjectiveWhoseDoneLeadsToTheResults()
		{
			PropsRun.Open();
			PropsRun.SetLive(true);
			RSCounter turns = PropsRun.Find<RSCounter>("EspressoValve");
			LiquidMixer espresso = PropsRun.Find<LiquidMixer>("Espresso");
			RSTieredObjective coffee = PropsRun.Find<RSTieredObjective>("MakeCoffee");
			Assert.False(coffee.IsComplete());
			ObjectiveListUI required = ChallengeRun.Field<ObjectiveListUI>(PlayerManager.activePlayer.playerUI.objectivesUI, "m_RequiredUI");
			Assert.Equal(new[] { "Make a coffee with the espresso machine" }, required.items.Select((i) => ChallengeRun.Field<TextMeshProUGUI>(i, "m_DescriptionText").text));

			for (int i = 0; i < 20; i++)
			{
				turns.transform.localRotation *= Quaternion.Euler(0, 0, 30);
				StandIn.Step();
			}
			// the valve counts its turn on the fixed step: let one pass after the last turn
			StandIn.Step(3);

			Assert.Equal(60, turns.CurrentValue());
			Assert.Equal(espresso.tintFillColor, espresso.liquidMaterial.material.GetColor("_Tint"));
			Assert.True(coffee.IsComplete());

			// the level's one required objective done, its Done opens the results; the progress saved under the metadata's id completes the level
			Assert.True(ChallengeRun.ShowResults().gameObject.activeInHierarchy);
			Assert.Contains(Saved(), (o) => o.id == Resources.Load<ChallengeMetadata>("Challenges/Props").objectives[0].id && o.IsComplete);
		}
	}
}
