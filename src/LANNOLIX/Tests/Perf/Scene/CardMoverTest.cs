/*
 * Runs a card-movement performance scene. Initialize hides every mover set. Run then starts a
 * coroutine that lays out one Card3D per bundle in the card list, loading each bundle and applying
 * its front material. Next, each mover set is enabled in turn and its MoveCards is timed with a
 * Stopwatch and frame-rate sampling. ReportResults prints the collected log and writes it to
 * GetLogOutPath.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Commands;
using LANNOLIX.CardShaders;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace LANNOLIX.Tests.Perf.Scene
{
	public class CardMoverTest : AbstractPerfTestScene {

		[SerializeField] private Camera _camera;
		[SerializeField] private GameObject _card3DPrefab;
		[SerializeField] private CardListBase _cardList;
		
		[SerializeField] private MoverSetTest[] _moverSetTests;

		private List<global::Card3D> _cards;

		protected override void Initialize() {
			_cards = new List<Card3D>();
			
			foreach( var mover in _moverSetTests ) {
				// Sets start inactive so that each one is switched on only when its turn comes in
				// RunMoverTest.
				mover.gameObject.SetActive( false );
			}
		}

		protected override void Run() {
			base.StartCoroutine( TestCoroutine() );
		}

		private IEnumerator TestCoroutine() {
			yield return this.PopulateCards();
			yield return this.RunMoverTest();
			yield return this.Complete();
		}

		private IEnumerator RunMoverTest() {
			var timer = new Stopwatch();
			foreach( var moverSet in _moverSetTests ) {
				moverSet.gameObject.SetActive( true );
				// Waiting one frame lets Unity run the newly enabled set's Start before timing
				// begins.
				yield return null;
				
				L( $"Mover Test Start : {moverSet.name}" );

				// The timer and the FPS samples are reset for each set, so the reported figures
				// cover only that set's MoveCards.
				timer.Stop();
				timer.Reset();
				timer.Start();
				framesPerSecond.ResetValues();
				yield return moverSet.MoveCards( _cards );
				timer.Stop();
				
				L( $"Mover Test Finish : {moverSet.name}" );
				L( $"Total Time : {timer.ElapsedMilliseconds}" );

				L( $"FPS Report : {framesPerSecond.Report()}" );
			}
		}
		
		private IEnumerator PopulateCards() {
			Debug.Log( "Initialize Card List" );
			yield return _cardList.InitializeList();
			
			Debug.Log( "Initialized" );
			var bundleNames = _cardList.ListOfCards();
			
			var origin = _camera.ScreenToWorldPoint( new Vector3( 0, 0, 0 ) );
			origin.x = 30;
			origin.z = -60;
			
			// Portrait uses 7 columns starting at x 30, z -60; landscape uses 14 columns starting
			// at x 42, z -34.
			var cols = 7;
			if( Screen.width > Screen.height ) {
				cols = 14;
				origin.x = 42;
				origin.z = -34;
			}

			for( var i = 0; i < bundleNames.Count; i++ ) {
				var bundleName = bundleNames[i];
				// Cards are reused, and a new one is instantiated only when the list is shorter
				// than the bundle count.
				if( i >= _cards.Count ) {
					var newCardObject = GameObject.Instantiate( _card3DPrefab );
					var newCard = newCardObject.GetComponent<global::Card3D>();
					_cards.Add( newCard );
				}

				var cardObject = _cards[i].gameObject;
				
				var transform = cardObject.transform;
				
				var position = Vector3.zero;
				// Columns step 7 units down x and rows 10 units up z. For example, i = 15 with 7
				// columns gives column 1, so x = 23, and row 2, so z = -40.
				position.x = origin.x - 7 * (i % cols);
				position.y = 0;
				position.z = origin.z + 10 * Mathf.Floor( i / (float)cols );
				transform.position = position;

				transform.eulerAngles = new Vector3( 90, 180, 0 );
				
				cardObject.SetActive( true );

				var cardFront = cardObject.transform.Find( "CardObject/MainCard/BigCardObjects/Card3DParts/cardFront" );

				// The bundle load and the material update are both awaited, so cards are prepared
				// one at a time.
				yield return AssetBundleManager.instance.LoadAssetBundle( new AssetBundleManager.LoadParams() {
					bundleName = bundleName,
					bundleKey = bundleName,
					keepAlive = true
				} );

				var cardBundle = AssetBundleManager.instance.GetLoadedAssetBundle( bundleName );

				var meshRenderer = cardFront.gameObject.GetComponent<MeshRenderer>();

				var request = new MaterialManager.MaterialUpdateRequest() {
					meshRenderer = meshRenderer,
					cardBundle = cardBundle
				};
				yield return MaterialManager.Instance.UpdateMaterialCo( request );
				// The name combines bundle and position so each card can be found in the
				// hierarchy.
				cardObject.name = $"{bundleName} {cardObject.transform.position}";
			}

			// Hides leftover cards beyond the current bundle count.
			for( var c = bundleNames.Count; c < _cards.Count; c++ ) {
				_cards[c].gameObject.SetActive( false );
			}
			
			L( framesPerSecond.Report() );

		}
		
		protected override IEnumerator ReportResults() {
			var contents = GetLogs();
			Debug.Log( contents );
			WriteFile( GetLogOutPath(), contents );
			yield return null;
		}

	}
}
