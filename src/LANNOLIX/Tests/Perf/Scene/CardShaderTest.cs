/*
 * Measures card-shader loading for several card lists in sequence. For each list it initializes
 * the list and times placing every card on the same grid used by the mover test, loading its
 * bundle and material. It then logs the elapsed time, hides surplus cards, lets the scene render
 * for five seconds and logs the FPS report. After the last list it starts Complete.
 */
using LANNOLIX.CardShaders;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LANNOLIX.AssetBundleSystem;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LANNOLIX.Tests.Perf.Scene
{
	public class CardShaderTest : AbstractPerfTestScene {

		[SerializeField] private Camera _camera;
		[SerializeField] private GameObject _card3DPartsPrefab;
		[SerializeField] private List<CardListBase> _cardLists;

		/// <summary>
		/// Card objects persist across lists, so a later list reuses the earlier instances.
		/// </summary>
		private List<GameObject> _cards;
		protected override void Initialize() {
			_cards = new List<GameObject>();
		}

		protected override void Run() {
			StartCoroutine( TestCardLists() );
		}

		private IEnumerator TestCardLists() {
			var timer = new Stopwatch();
			
			for( var b = 0; b < _cardLists.Count; b++ ) {
				var currentCardList = _cardLists[b];
				Debug.Log( "Initialize Card List");
				yield return currentCardList.InitializeList();
				
				Debug.Log( "Initialized");
				var bundleNames = currentCardList.ListOfCards();

				timer.Stop();
				// Restart zeroes and starts the timer, so the elapsed time covers only this list's
				// card loading, not its initialization.
				timer.Restart();
				
				var origin = _camera.ScreenToWorldPoint( new Vector3( 0, 0, 0 ) );
				origin.x = 30;
				origin.z = -60;
				
				var cols = 7;
				if( Screen.width > Screen.height ) {
					cols = 14;
					origin.x = 42;
					origin.z = -34;
				}

				for( var c = 0; c < bundleNames.Count; c++ ) {
					var bundleName = bundleNames[c];
					if( c >= _cards.Count ) {
						_cards.Add( GameObject.Instantiate( _card3DPartsPrefab ) );
					}

					var cardObject = _cards[c];
				
					var transform = cardObject.transform;
					
					var position = Vector3.zero;
					// Same grid as the mover test: for example, c = 8 with 7 columns gives x =
					// origin.x - 7 and z = origin.z + 10.
					position.x = origin.x - 7 * (c % cols);
					position.y = 0;
					position.z = origin.z + 10 * Mathf.Floor( c / (float)cols );
					transform.position = position;

					cardObject.SetActive( true );

					// In the parts prefab, cardFront is a direct child of the root.
					var cardFront = cardObject.transform.Find( "cardFront" );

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
					cardObject.name = $"{bundleName} {cardObject.transform.position}";
				}
				timer.Stop();
				Debug.Log( "Loaded All Cards after : " + timer.Elapsed );

				L( $"Loaded All Cards after {timer.Elapsed}" );

				// A list shorter than the previous one would otherwise leave that list's extra
				// cards visible.
				for( var c = bundleNames.Count; c < _cards.Count; c++ ) {
					_cards[c].SetActive(false);
				}
				
				// Five seconds with all of this list's cards on screen before the FPS report is
				// logged.
				yield return new WaitForSeconds( 5 );
				
				L( framesPerSecond.Report() );
			}

			StartCoroutine( Complete() );
		}
		
		protected override IEnumerator ReportResults() {
			Debug.Log( GetLogs() );
			WriteFile( GetLogOutPath(), GetLogs() );
			yield break;
		}

	}
}
