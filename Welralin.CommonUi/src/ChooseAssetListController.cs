/*
 * Builds the asset list behind the picker. Clear fills a default list, either all subscribed
 * symbols or an initial list, sorted by long name. A search queries the symbol service for
 * begin-with and then contains matches, and sets FirstSymbol only when the first enabled result
 * matches the search exactly. The public Generate falls back to the last search that produced
 * items, and OnClick raises OnSymbolChoosen with the clicked item's symbol.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Binding;
using ElteVex.Provider;
using ElteVex.Mapper.Serialization;

namespace Welralin.CommonUi
	{
	
	public class ChooseAssetListController : UiController
		{
		public delegate bool DisableDelegate(Symbol symbol);

		public event OnSymbolDelegate OnSymbolChoosen;
		
		public readonly ItemsList<ChooseAssetItem> Items = new ItemsList<ChooseAssetItem>();
		private readonly List<Symbol> _symbols = new List<Symbol>();

		/// <summary>
		/// The last search accepted by the public Generate; it is restored when a new search finds
		/// nothing.
		/// </summary>
		private string _lastSearch = String.Empty;

		public bool ShowAllSubscribedSymbolsWhenEmpty
			{
			private get;
			set;
			}

		public IEnumerable<Symbol> InitialSymbolList
			{
			private get;
			set;
			}

        public bool ShowOnlyFromRsql	
            {
            get;
            set;
            }

		public Symbol FirstSymbol
			{
			get;
			private set;
			}

        public void Clear()
			{
			_symbols.Clear();
			Items.Clear();
			FirstSymbol = null;

			// Subscribed Nom symbols are added first, then Rsql ones unless ShowOnlyFromRsql is
			// set; both go into the same list. InitialSymbolList is used only when this option is
			// off.
			if(ShowAllSubscribedSymbolsWhenEmpty)
				{
				IProvider provider = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Nom);
				if (provider != null)
					{
					provider.GetAllSubscribedSymbols(_symbols);
					}

                if (!ShowOnlyFromRsql)
                    {
                    provider = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Rsql);
                    if (provider != null)
                        {
                        provider.GetAllSubscribedSymbols(_symbols);
                        }
                    }
				}
			else if (InitialSymbolList != null)
				{
				_symbols.AddRange(InitialSymbolList);
				}

			if(_symbols.Count > 0)
				{
				// Sorting uses string.CompareTo, a culture-sensitive comparison of long names.
				_symbols.Sort((s1, s2) => s1.LongName.CompareTo(s2.LongName));

				for (int i = 0; i < _symbols.Count; ++i)
					{
					Symbol symbol = _symbols[i];
					// The final flag marks the last item.
					Items.Add(new ChooseAssetItem(string.Empty, symbol, true, i == _symbols.Count - 1));
					}
				}
			}

		/// <summary>
		/// An empty search clears the list. For a search with no matches the text reverts to
		/// _lastSearch: typing "ABQ" after "AB" regenerates "AB" and hands "AB" back through
		/// search. With no earlier search the list is cleared and _lastSearch stays empty.
		/// </summary>
		public void Generate(ref String search, DisableDelegate disableDelegate)
			{
			if (search.Length > 0)
				{
				if (!Generate(search, disableDelegate))
					{
					search = _lastSearch;
					if (search.Length > 0)
						{
						Generate(search, disableDelegate);
						}
					else
						{
						Clear();
						}
					}
				}
			else
				{
				Clear();
				}

			_lastSearch = search;
			}

		private bool Generate(String search, DisableDelegate disableDelegate)
			{
			// The search is upper-cased before querying, and it is stored that way in each item.
			search = search.ToUpperInvariant();
			NomServiceProvider nomServiceProvider = Services.Get<NomServiceProvider>();

			_symbols.Clear();
			FirstSymbol = null;
            // Both queries append to _symbols, begin-with matches first and then contains matches.
            nomServiceProvider.FindSymbols_BeginWith(search, ShowOnlyFromRsql, _symbols);
            nomServiceProvider.FindSymbols_Contains(search, ShowOnlyFromRsql, _symbols);

            Items.Clear();
			bool first = false;
			for (int i = 0; i < _symbols.Count; ++i)
				{
				Symbol s = _symbols[i];

				if (disableDelegate != null && disableDelegate(s))
					{
					Items.Add(new ChooseAssetItem(search, s, false, i == _symbols.Count - 1));
					continue;
					}

				// Only the first enabled symbol is tested. It becomes FirstSymbol only if its
				// short or long name equals the search, ignoring case; later symbols never become
				// FirstSymbol.
				if (!first && FirstSymbol == null)
					{
					if (s.ShortName.Equals(search, StringComparison.OrdinalIgnoreCase)
						|| s.LongName.Equals(search, StringComparison.OrdinalIgnoreCase))
						{
						FirstSymbol = s;
						}

					first = true;
					}
				Items.Add(new ChooseAssetItem(search, s, true, i == _symbols.Count - 1));
				}

			// Disabled items count too, so a search whose matches are all disabled still counts as
			// having results.
			return Items.Count > 0;
			}

		public void OnClick(ChooseAssetItem binding)
			{
			if (OnSymbolChoosen != null)
				{
				OnSymbolChoosen(binding.Symbol);
				}
			}
		}
	}
