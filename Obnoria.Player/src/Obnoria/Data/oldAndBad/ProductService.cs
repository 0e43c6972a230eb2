/*
 * Loads a product setup for a program from a configured web endpoint and turns the XML reply into
 * a ProductSetup, which is delivered through OnProductSetupReady. GetProductSetup starts an
 * asynchronous download. DownloadChannelsCompleted sorts the reply into an error or a usable
 * document, and HydrateProductSetup builds groups, products, providers and content from it using
 * the LINQ-to-XML Hydrate queries. Four built-in groups held by the instance fill in any group the
 * server omits. The same group objects are reused and mutated on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Resources;
using System.Windows;
using System.Xml.Linq;
using Obnoria.Model;
using static Obnoria.Model.Settings;

namespace Obnoria.Data.oldAndBad {
	public class ProductService : IProductService {
		/// <summary>
		/// Built-in groups, created only in the constructor and reused for every setup. A
		/// UserAlreadyHas flag set on one of them during one call stays set for later calls.
		/// </summary>
		private ObservableCollection<ProductGroup> _hardcodedProductGroups;
		/// <summary>
		/// Product id searched for after hydration to fill productSetup.Campaign.
		/// </summary>
		private const int CAMPAIGN_ID = 56;
		
		/// <summary>
		/// Raised once per completed download, carrying either an exception or a setup, never both.
		/// </summary>
		public event GetProductSetupReadyEvent OnProductSetupReady;
		public string ProductSetupEndpoint { get; set; }
		public bool isMock { get { return false; } }
		public bool IsMock { get { return false; } }

		/// <summary>
		/// Built-in groups with Ids 3, 2, 1 and 12. All are invisible, not purchasable and have no
		/// products, so they only act as placeholders next to server data.
		/// </summary>
		public ProductService() {
			_hardcodedProductGroups = new ObservableCollection<ProductGroup>{

				new ProductGroup{
					Id = 3,
					Name = "Obnoria Gull",
					SortIndex = 0,
					ValidForPurchase = false,
					UserAlreadyHas=false,
					Visible=false,
					MinPrice=199.00,
					Description = "Tilgang til alt av sport, nyheter og underholdning på Obnoria",
					Campaign = false,
					ProgramName="",
					Products = new ObservableCollection<Product>(),
					Content = new ObservableCollection<ProductGroupContentItem>{ 
						new ProductGroupContentItem() { Content="Direkte", SortIndex=1, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Nyhetene & Fakta", SortIndex=2, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Underholdning", SortIndex=3, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Sporten", SortIndex=4, ValidForPurchase=false, Visible=true },
					}
				},
				new ProductGroup{
					Id = 2,
					Name = "Obnoria Sport",
					SortIndex = 1,
					ValidForPurchase = false,
					UserAlreadyHas=false,
					Visible=false,
					MinPrice=159.00,
					Description = "Kanal Nord Sport",
					Campaign = false,
					ProgramName="",
					Products = new ObservableCollection<Product>(),
					Content = new ObservableCollection<ProductGroupContentItem>{ 
						new ProductGroupContentItem() { Content="Direkte", SortIndex=1, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Nyhetene & Fakta", SortIndex=2, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Underholdning", SortIndex=3, ValidForPurchase=false, Visible=false },
						new ProductGroupContentItem() { Content="Sporten", SortIndex=4, ValidForPurchase=false, Visible=true },
					}
				},
				new ProductGroup{
					Id = 1,
					Name = "Obnoria Pluss",
					SortIndex = 2,
					ValidForPurchase = false,
					UserAlreadyHas=false,
					Visible=false,
					MinPrice=99.00,
					Description = "Obnoria Pluss",
					Campaign = false,
					ProgramName="",
					Products = new ObservableCollection<Product>(),
					Content = new ObservableCollection<ProductGroupContentItem>{ 
						new ProductGroupContentItem() { Content="Direkte", SortIndex=1, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Nyhetene & Fakta", SortIndex=2, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Underholdning", SortIndex=3, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Sporten", SortIndex=4, ValidForPurchase=false, Visible=false },
					}
				},
				new ProductGroup{
					Id = 12,
					Name = "Obnoria basis",
					SortIndex = 3,
					ValidForPurchase = false,
					UserAlreadyHas=false,
					Visible=false,
					MinPrice=59.00,
					Description = "Obnoria Pluss",
					Campaign = false,
					ProgramName="",
					Products = new ObservableCollection<Product>(),
					Content = new ObservableCollection<ProductGroupContentItem>{ 
						new ProductGroupContentItem() { Content="Direkte", SortIndex=1, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Nyhetene & Fakta", SortIndex=2, ValidForPurchase=false, Visible=true },
						new ProductGroupContentItem() { Content="Underholdning", SortIndex=3, ValidForPurchase=false, Visible=false },
						new ProductGroupContentItem() { Content="Sporten", SortIndex=4, ValidForPurchase=false, Visible=false },
					}
				}
				
			};
		}
		
		public ResourceManager ResourceManager { get; set; }
		
		/// <summary>
		/// The program id is appended straight onto the configured URI, so that URI must already
		/// end where the id value belongs. The result arrives only through the event, and each call
		/// uses its own WebClient.
		/// </summary>
		public void GetProductSetup(int progId, int filterProductGroupId, int filterProductId) {
			var webClient = new WebClient();
			webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadChannelsCompleted);
			webClient.DownloadStringAsync
				( 
					new Uri(
							Global.GetDataSource("ProductService").Url.AbsoluteUri + 
							progId +
							"&productGroupId=" + filterProductGroupId.ToString(CultureInfo.InvariantCulture) +
							"&productId=" + filterProductId.ToString(CultureInfo.InvariantCulture)
						) 
				);
		}

		public void DownloadChannelsCompleted(object sender, DownloadStringCompletedEventArgs e) {
			// Cancelled is tested before Result is read, because reading Result on a cancelled or
			// failed operation throws. On cancellation e.Error may be null, so subscribers can
			// receive neither an error nor a setup.
			if (e.Cancelled || e.Error != null || e.Result == null) {
				if (OnProductSetupReady != null) OnProductSetupReady(this, new GetProductSetupReadyEventArgs(e.Error, null));
				return;
			}

			var productSetup = new ProductSetup();
			try {
				var doc = XDocument.Parse(e.Result);
				// A "result" element marks a standard response wrapper. An unsuccessful wrapper
				// reports its first error message, or a generic message when the error list is
				// empty.
				if (doc.Descendants("result").Count() > 0) {
					try {
						doc = XDocument.Parse(e.Result);
						var standardResult = StandardResultService.HydrateResponse(doc);
						if (!standardResult.Success) {
							if (OnProductSetupReady != null) OnProductSetupReady(this, new GetProductSetupReadyEventArgs(new Exception(standardResult.Errors.Count > 0 ? standardResult.Errors[0].Message : "Det er oppstått en feil."), null));
							return;
						}
						HydrateProductSetup(doc, productSetup);
					}
					catch (Exception) {
						if (OnProductSetupReady != null) OnProductSetupReady(this, new GetProductSetupReadyEventArgs(new Exception("Det er oppstått en feil."), null));
						return;
					}
				}
				else if (doc.Descendants("error").Count() > 0) {
					throw new Exception(doc.Descendants("error").First().Value);
				}
				else {
					HydrateProductSetup(doc, productSetup);
				}
			}
			catch (Exception ex) {
				if (OnProductSetupReady != null) OnProductSetupReady(this, new GetProductSetupReadyEventArgs(ex, null));
				return;
			}
			// Reached only when no branch above returned early.
			if (OnProductSetupReady != null) OnProductSetupReady(this, new GetProductSetupReadyEventArgs(null, productSetup));
		}

		/// <summary>
		/// Does all its work only when the XML contains at least one productGroup. Otherwise the
		/// setup keeps an empty ProductGroups list, and no built-in groups, remarks or campaign are
		/// added. An exception anywhere here surfaces as a failed setup through the caller's catch.
		/// </summary>
		private void HydrateProductSetup(XDocument xml, ProductSetup productSetup) {
			
			List<ProductGroup> productGroups = HydrateProductGroups(xml).ToList();
			string currency = "";
			if(xml.Descendants("currency").Count() > 0){
				currency = xml.Descendants("currency").First().Value;
			}

			productSetup.ProductGroups = new ObservableCollection<ProductGroup>();
			if (productGroups.Count > 0) {
				// Collects every content name seen across groups once, as invisible, unpurchasable
				// placeholders used to pad the groups later.
				productSetup.ProductGroupContentItems = new ObservableCollection<ProductGroupContentItem>();
				foreach (var productGroup in productGroups) {
					List<Product> products = HydrateProducts(xml, productGroup.Id).ToList();
					foreach (var product in products) {
						var productProviders = HydrateProductProviders(xml, product.Id).ToList();
						product.ProductProviders = new ObservableCollection<ProductProvider>();
						product.TotalPrice = 0;
                        productProviders.ForEach(p => {
							// The first matching substring decides the type, so a name containing
							// both "SMS" and "Telenor" becomes CPA. The running maximum of
							// TotalPrice computed here is overwritten just below.
							p.Type = p.Name.Contains("Kredittkort") ? ProductProviderType.CREDITCARD : (p.Name.Contains("SMS") ? ProductProviderType.CPA : (p.Name.Contains("NextGenTel") ? ProductProviderType.PARTNER : (p.Name.Contains("Telenor") ? ProductProviderType.PARTNER : (p.Name.Contains("Klarna") ? ProductProviderType.KLARNA : (p.Name.Contains("DIBS") ? ProductProviderType.DIBS : ProductProviderType.UNKNOWN)))));
							p.ShortName = p.Name.Contains("NextGenTel") ? "NextGenTel" : p.Name.Contains("Telenor") ? "Telenor" : p.Name;
							product.TotalPrice = (p.TotalPrice > product.TotalPrice) ? p.TotalPrice : product.TotalPrice;
							p.Enabled = true;
							product.ProductProviders.Add(p); });
						// The product total ends up as the first provider's total. With provider
						// totals 100 then 150, the loop leaves 150, and this line sets it to 100.
						if (productProviders.Count > 0) {
							product.TotalPrice = productProviders[0].TotalPrice;
						}
					}
					
					bool showInvisible = false;
					
					// Products marked invisible are shown only when the whole setup has exactly
					// one group holding exactly one product.
					if(productGroups.Count == 1 && products.Count == 1){
						showInvisible = true;
					}
					
					
					var productCollection = new ObservableCollection<Product>();
					// Uses the same visibility rule as the loop below, so the minimum covers only
					// products that are shown.
					var minPrice = findMinPrice(showInvisible, products);
					products
						.ForEach(p => { 
							if (showInvisible || p.Visible) {
								p.PaymentDescription = getPaymentDescription(p);
								// Reads ProductProviders[0], so every shown product needs at least
								// one provider or hydration fails.
								setProductValidTo(p);
								productCollection.Add(p);
							}
						});
					productGroup.Products = productCollection;
					productGroup.MinPrice = minPrice;
					productGroup.Currency = currency;
					productGroup.Content = new ObservableCollection<ProductGroupContentItem>();
					var productContent = HydrateProductContent(xml, productGroup.Id).ToList();
					// Server-listed content is visible and inherits the group's purchasability.
					productContent.ForEach(c => { c.ValidForPurchase = productGroup.ValidForPurchase; c.Visible = true; productGroup.Content.Add(c); });
					productContent.ForEach(c => {
						// Deduplicates by exact Content text, keeping the SortIndex of the first
						// group that lists it.
						if (productSetup.ProductGroupContentItems.Count(item => item.Content == c.Content) == 0)
							productSetup.ProductGroupContentItems.Add(new ProductGroupContentItem() { Content = c.Content, SortIndex = c.SortIndex, ValidForPurchase = false, Visible = false });
					});
					// Groups 9 and 11 are kept out of ProductGroups, though they still take part
					// in the content padding below. A purchasable group 9 marks the whole setup as
					// free.
					if (productGroup.Id != 9 && productGroup.Id != 11) productSetup.ProductGroups.Add(productGroup);
					if (productGroup.Id == 9 && productGroup.ValidForPurchase) productSetup.IsFree = true;
					// UpgradeFrom is -1 when the element is missing. When no built-in group has
					// the id, UpgradeFrom is left unchanged but UpgradeFromName is still set.
					if (productGroup.UpgradeFrom > -1) {
						foreach (var tmp in _hardcodedProductGroups) {
							if (tmp.Id == productGroup.UpgradeFrom) {
								tmp.UserAlreadyHas = true;
								productSetup.UpgradeFrom = tmp;
							}
						}
						productSetup.UpgradeFromName = productGroup.UpgradeFromName;
					}
				}
				var comparator = new ContentItemComparator();
				foreach (var productGroup in productGroups) {
					// Adds the placeholders that ContentItemComparator finds absent from this
					// group, then rebuilds Content ordered by SortIndex.
					var contentExceptProductGroupContentList = productSetup.ProductGroupContentItems.Except(productGroup.Content, comparator).ToList();
					contentExceptProductGroupContentList.ForEach(content => productGroup.Content.Add(content));
					// OrderBy holds the old collection, so assigning a new Content before
					// enumerating still yields the old items.
					var sortedContent = productGroup.Content.OrderBy(x => x.SortIndex);
					productGroup.Content = new ObservableCollection<ProductGroupContentItem>();
					foreach (var tmp in sortedContent) {
						productGroup.Content.Add(tmp);
					}
				}
				// Built-in groups are appended after the server groups. The stable OrderBy then
				// interleaves them by SortIndex.
				AddMissingProductGroups(productSetup);
                productSetup.ProductGroups = new ObservableCollection<ProductGroup>(productSetup.ProductGroups.OrderBy(x => x.SortIndex).ToList());
				productSetup.Remarks = HydrateRemarks(xml);
				// The search includes the built-in groups, which have no products, so only server
				// products can match. ProductGroupId is fixed at 2 whichever group matched.
				ProductAndProductGroup paPvod = getProduct(CAMPAIGN_ID, productSetup.ProductGroups);
				if (paPvod != null) {
					productSetup.Campaign = new ProductCampaign()
					{
						ProductGroupId = 2,
						ProductId = CAMPAIGN_ID,
						Name = paPvod.Product.Name,
						Title = paPvod.Product.Description,
						Description = string.Empty,
						Period = paPvod.Product.PeriodName,
						Price = paPvod.Product.Price
					};
				}
			}
		}

		/// <summary>
		/// Adds the built-in instances the comparator finds missing from the server list. They are
		/// the same objects each time, not copies.
		/// </summary>
		protected virtual void AddMissingProductGroups(ProductSetup productSetup) {
			var productGroupComparator = new ProductGroupComparator();
			var hardcodedProductGroups = _hardcodedProductGroups.Except(productSetup.ProductGroups, productGroupComparator).ToList();
			foreach (var productGroup in hardcodedProductGroups) {
				productSetup.ProductGroups.Add(productGroup);
			}
		}

		/// <summary>
		/// Uses the first provider's initial period when it is positive and the product has a
		/// single minimum period. Otherwise it uses PeriodLength × MinimumPeriods seconds, e.g.
		/// 2678400 × 3 = 8035200 s. A missing minimumPeriods parses as -1, giving a time in the
		/// past.
		/// </summary>
		protected virtual void setProductValidTo(Product p){
			p.ValidTo = DateTime.Now.AddSeconds((p.ProductProviders[0].InitPeriod > 0 && p.MinimumPeriods == 1) ? p.ProductProviders[0].InitPeriod : p.PeriodLength * p.MinimumPeriods);
		}

		/// <summary>
		/// The first eligible product seeds the minimum whatever its period, and later ones replace
		/// it only if cheaper and monthly. For [weekly 49, monthly 79] the result is 49; for
		/// [monthly 99, weekly 29, monthly 79] it is 79. A price of 0 leaves the seed open for the
		/// next product.
		/// </summary>
		protected virtual double findMinPrice(bool showInvisible, List<Product> products){
			double minPrice = 0;	
			products.ForEach(p => { 
							if (showInvisible || p.Visible) {
								if (minPrice == 0 || (minPrice > p.Price && p.PeriodLength == 2678400)) { // PeriodLength == 2678400 include only months
									minPrice = p.Price;
								}
							}
						});
			return minPrice;
	
		}

		/// <summary>
		/// The break leaves only the inner loop, so scanning continues through later groups and the
		/// last match wins. Ids of zero or less return null.
		/// </summary>
		public ProductAndProductGroup getProduct(int pProductId, ObservableCollection<ProductGroup> pProductGroups) {
			ProductGroup selectedProductGroup = null;
			Product selectedProduct = null;
			if (pProductId > 0) {
				foreach (var productGroup in pProductGroups) {
					foreach (var product in productGroup.Products) {
						if (product.Id == pProductId) {
							selectedProductGroup = productGroup;
							selectedProduct = product;
							break;
						}
					}
				}
				if (selectedProductGroup != null && selectedProduct != null) {
					return new ProductAndProductGroup()
					{
						ProductGroup = selectedProductGroup,
						Product = selectedProduct
					};
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// With MinimumPeriods 12, PeriodLength 2678400, Price 99 and PeriodName "mnd", this gives
		/// "12 mnd bindingstid (99,– pr. mnd)". An unrecognised period length leaves a double
		/// space. The price is formatted with the current culture.
		/// </summary>
		public virtual string getPaymentDescription(Product p) {
			string tmpPeriodName = "{0} ({1},– pr. {2})";
			string bindingstid;
			if (p.MinimumPeriods > 1) {
				string bindingstidPeriod;
				switch (p.PeriodLength) {
					case 604800:
						bindingstidPeriod = "uker";
						break;
					case 2678400:
						bindingstidPeriod = "mnd";
						break;
					default:
						bindingstidPeriod = "";
						break;
				}
				bindingstid = p.MinimumPeriods + " " + bindingstidPeriod + " bindingstid";
			}
			else {
				bindingstid = "Ingen bindingstid";
			}

			return string.Format(tmpPeriodName, bindingstid, p.Price, p.PeriodName);
		}
		
		private const string DEFAULT_REMARKS = "* Kanal Nord, Kanal Nord Zebra, Kanal Nord Filmkanalen og Kanal Nord Nyhetskanalen er inkludert uten tillegg i prisen.";
		/// <summary>
		/// Takes the first remarks element anywhere in the document, otherwise DEFAULT_REMARKS.
		/// </summary>
		private string HydrateRemarks(XDocument xml) {
			if (xml.Descendants("remarks").Count() > 0) {
				return xml.Descendants("remarks").First().Value;	
			}
			return DEFAULT_REMARKS;
		}

		/// <summary>
		/// Deferred query, forced by ToList at the call site. The explicit int cast throws if a
		/// productGroup lacks an id element. Descendants also picks up contentType elements nested
		/// deeper inside the group.
		/// </summary>
		private IEnumerable<ProductGroupContentItem> HydrateProductContent(XDocument xml, long id) {
			return from productGroup in xml.Descendants("productGroup") where (int)productGroup.Element("id") == id
			from contentType in productGroup.Descendants("contentType")
			select new ProductGroupContentItem {
				Content = ParseUtility.ParseString(contentType.Element("content")),
				SortIndex = ParseUtility.ParseInt(contentType.Element("sortIndex"))
			};
		}

		/// <summary>
		/// Searches every product element in the document regardless of group, so a product id
		/// repeated under several groups gathers providers from each. Description comes from the
		/// product, not the provider. TimeAddedToEnddate is read as milliseconds, while ValidTo
		/// treats initPeriod as seconds.
		/// </summary>
		protected virtual IEnumerable<ProductProvider> HydrateProductProviders(XDocument xml, long id) {
			return from product in xml.Descendants("product") where (int)product.Element("id") == id
			from productProvider in product.Descendants("productProvider")
			select new ProductProvider {
				Id = ParseUtility.ParseLong(productProvider.Element("id"), -1),
				Name = ParseUtility.ParseString(productProvider.Element("name")),
				Price = ParseUtility.ParseDouble(productProvider.Element("price")),
				InitPrice = ParseUtility.ParseDouble(productProvider.Element("initPrice")),
				InitPeriod = ParseUtility.ParseLong(productProvider.Element("initPeriod")),
				TotalPrice = ParseUtility.ParseDouble(productProvider.Element("totalPrice")),
				Description = ParseUtility.ParseString(product.Element("description")),
				TimeAddedToEnddate = TimeSpan.FromMilliseconds(ParseUtility.ParseLong(productProvider.Element("timeAddedToEnddate"))),
				ValidTo = DateTime.Now.AddSeconds(ParseUtility.ParseLong(productProvider.Element("initPeriod")))
			};
		}

		/// <summary>
		/// PeriodName is lowercased. PaymentType, PeriodName and PeriodLength fall back to
		/// SUBSCRIPTION, "" and -1 when the period element is missing.
		/// </summary>
		private IEnumerable<Product> HydrateProducts(XDocument xml, long id) {
			return from productGroup in xml.Descendants("productGroup") where (int)productGroup.Element("id") == id
			from product in productGroup.Descendants("product")
			select new Product {
				Id = ParseUtility.ParseInt(product.Element("id"), -1),
				Name = ParseUtility.ParseString(product.Element("name")),
				Description = ParseUtility.ParseString(product.Element("description")),
				Package = ParseUtility.ParseString(product.Element("productPackage")),
				Price = ParseUtility.ParseDouble(product.Element("price")),
				MinimumPeriods = ParseUtility.ParseInt(product.Element("minimumPeriods"), -1),
				Visible = ParseUtility.ParseBool(product.Element("visible")),
				PaymentType = (product.Element("period") != null) ? (PaymentType) ParseUtility.ParseEnum(product.Element("period").Element("paymentType"), PaymentType.SUBSCRIPTION, typeof(PaymentType)) : PaymentType.SUBSCRIPTION,
				PeriodName = (product.Element("period") != null) ? ParseUtility.ParseString(product.Element("period").Element("name"), "").ToLower() : "",
				PeriodLength = (product.Element("period") != null) ? ParseUtility.ParseLong(product.Element("period").Element("period"), -1) : -1
			};
		}

		/// <summary>
		/// Groups are ordered by sortIndex, defaulting to 1, before projection, which fixes the
		/// order in which HydrateProductSetup processes them. A missing id becomes -1.
		/// </summary>
		protected virtual IEnumerable<ProductGroup> HydrateProductGroups(XDocument xml) {
			return from productGroup in xml.Descendants("productGroup").OrderBy(productGroup => ParseUtility.ParseInt(productGroup.Element("sortIndex"), 1))
			select new ProductGroup {
				Id = ParseUtility.ParseInt(productGroup.Element("id"), -1),
				Name = ParseUtility.ParseString(productGroup.Element("name"), ""),
				Description = ParseUtility.ParseString(productGroup.Element("description"), ""),
				Visible = ParseUtility.ParseBool(productGroup.Element("visible")),
				SortIndex = ParseUtility.ParseInt(productGroup.Element("sortIndex"), 1),
				ValidForPurchase = ParseUtility.ParseBool(productGroup.Element("validForPurchase")),
				UpgradeFrom = ParseUtility.ParseInt(productGroup.Element("upgradeFromProductGroupId"), -1),
				UpgradeFromName = ParseUtility.ParseString(productGroup.Element("upgradeFromGroupName"), ""),
				ImageUrl = ParseUtility.ParseString(productGroup.Element("imageUrl"), "")
			};
		}
	}
}
