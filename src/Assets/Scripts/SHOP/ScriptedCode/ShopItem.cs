/*
 * Fills one shop entry's labels from the store product list and marks the entry as owned when
 * saved purchase flags cover it. Set is the entry point. It looks the product up by id in
 * ShopWindow.Products and writes the title, description, price and currency. It then asks
 * DisablePriceAllPlatformsAndAddDescriptionsForWP8 to swap the price for the purchased icon when
 * SaveShop shows that the item, or a bundle holding it, is owned. For the pro version and the
 * custom bundle it sums the prices of the included products to show a struck-through total and a
 * discount percentage. Other items lose the total and the bestseller badge and get a grey buy
 * background.
 */
using System;
using System.Text;

using UnityEngine;

/// <summary>
/// Every label and object reference is dereferenced without null checks, so all of them must be
/// assigned on the component.
/// </summary>
public class ShopItem : MonoBehaviour
{

    #region Fields

    public UILabel title; // Заголовок
    public UILabel text; // Описание
    public UILabel priceText; // Цена
    public UILabel codeText; // Код валюты
    
    public UILabel percentText; // Число процентов выгоды
    public UILabel fullPrice; // Перечеркнутая цена
    /// <summary>
    /// Stays visible only for the pro version; Set hides it for the custom bundle and for every
    /// single item.
    /// </summary>
    public GameObject most; // Лидер продаж

    public ShopButton button; // Кнопка "Купить"
    /// <summary>
    /// DisablePrice shows this in place of the price and the buy button.
    /// </summary>
    public GameObject purchased; // Иконка "Куплено"

    #endregion

    #region Methods
    
    /// <summary>
    /// The name argument is the store product identifier. If no product in ShopWindow.Products
    /// matches, the method only renames the object and leaves every label as it was.
    /// </summary>
    public void Set(string name)
    {
        // The rename happens before the lookup, so the object carries the id even when no product
        // matches.
        this.transform.name = name;

        StoreKitProduct info = null;
        // This is a linear search; if ids are duplicated, the first match wins.
        for (int i = 0; i < ShopWindow.Products.Count; i++)
        {
            if (ShopWindow.Products[i].productIdentifier == name)
            {
                info = ShopWindow.Products[i];
                break;
            }
        }

        if (info != null)
        {
            title.text = info.title;
            text.text = info.description;
            // The discount code below reads the price back from this label, not from info.price.
            priceText.text = PriceConverter.SimpleConverter(info.price);
            codeText.text = info.currencyCode;

            // This runs before the bundle branches. An owned bundle therefore still gets its
            // struck-through total written, even after DisablePrice has hidden that label's
            // parent.
            DisablePriceAllPlatformsAndAddDescriptionsForWP8(name);

            if (name == "com.drasaren.guitartuna.proversion")
            {
                float fullPriceParam = 0;

                // Sums every id that does not contain "chords", plus the all-chords pack. Single
                // chord packs count only through the all-chords pack. The pro version itself, the
                // custom bundle and the five single instruments named below are excluded.
                for (int i = 0; i < ShopWindow.Products.Count; i++)
                {
                    if (!ShopWindow.Products[i].productIdentifier.Contains("chords") || ShopWindow.Products[i].productIdentifier == "com.drasaren.guitartuna.chordsall")
                    {
                        if (ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.proversion" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.custombundle" &&
                            ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.guitar7" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.guitar12" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.mandolin" &&
                            ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.banjo" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.balalaika")
                        {

                            float priceParam = 0;
                            priceParam = (PriceConverter.Convert(ShopWindow.Products[i].price));


                            fullPriceParam += priceParam;
                        }
                    }
                }

                float priceText1 = PriceConverter.Convert(priceText.text);
                // Uses two decimals and the currency code of the shown product, not the codes of
                // the summed products.
                fullPrice.text = "" + (fullPriceParam).ToString("0.00") + " " + info.currencyCode;
                // Worked example: a sum of 20.00 and a price label of 5.00 give 5/20 = 0.25, then
                // 1 - 0.25 = 0.75, and times 100 that is 75, so the label reads "-75%". The int
                // cast truncates, so 74.9 would show "-74%".
                percentText.text = "-" + ((int)((1 - (priceText1 / (fullPriceParam * 1f))) * 100)).ToString() + "%";
            }
            else if (name == "com.drasaren.guitartuna.custombundle")
            {
                float fullPriceParam = 0;

                for (int i = 0; i < ShopWindow.Products.Count; i++)
                {
                    // Same sum as for the pro version, except that every chord id is left out, the
                    // all-chords pack included.
                    if (!ShopWindow.Products[i].productIdentifier.Contains("chords") && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.proversion" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.custombundle" &&
                        ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.guitar7" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.guitar12" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.mandolin" &&
                        ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.banjo" && ShopWindow.Products[i].productIdentifier != "com.drasaren.guitartuna.balalaika")
                    {
                        float priceParam = 0;
                        priceParam = (PriceConverter.Convert(ShopWindow.Products[i].price));


                        fullPriceParam += priceParam;
                    }
                }

                float priceText1 = PriceConverter.Convert(priceText.text);
                fullPrice.text = "" + (fullPriceParam).ToString("0.00") + " " + info.currencyCode;
                percentText.text = "-" + ((int)((1 - (priceText1 / (fullPriceParam * 1f))) * 100)).ToString() + "%";

                // The buy background is found as a child named "BuyBG" under the price label's
                // parent. If that child is missing, Find returns null and GetComponent throws.
                priceText.transform.parent.Find("BuyBG").GetComponent<UISprite>().color = Color.grey;
                // Unlike the pro version, the custom bundle loses the bestseller badge.
                most.SetActive(false);
            }
            //Выключить проценты и перечеркнутую цену у отдельных покупок
            else
            {
                // Single items get the grey background, no struck-through price and no badge.
                priceText.transform.parent.Find("BuyBG").GetComponent<UISprite>().color = Color.grey;
                fullPrice.transform.parent.gameObject.SetActive(false);
                most.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps each product id to the SaveShop flags that mean it is owned: its own flag, or a bundle
    /// that includes it. The custom bundle or the pro version covers the instrument items. Chord
    /// packs are covered by the all-chords pack or the pro version, not by the custom bundle. Ids
    /// not listed here fall through with no change.
    /// </summary>
    private void DisablePriceAllPlatformsAndAddDescriptionsForWP8(string name)
    {
        switch (name)
        {
            case "com.drasaren.guitartuna.proversion":
                if (SaveShop.proVersion)
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.violin":
                if (SaveShop.violin1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion)
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.guitars":
                if (SaveShop.guitars1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion)
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.otherinstruments":
                if (SaveShop.otherInstr1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion)
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.custombundle":
                if (SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.heavybundle":
                if (SaveShop.bundle1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.openbundle":
                if (SaveShop.bundle2Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            // Ukulele also counts as owned when the cavaquinho flag is set.
            case "com.drasaren.guitartuna.ukulele":
                if (SaveShop.ukulele1Open || SaveShop.cavaquinho1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            // Either of the two bass flags is enough, and the banjo case below works the same way.
            case "com.drasaren.guitartuna.bass":
                if (SaveShop.bass41Open || SaveShop.bass51Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.banjo":
                if (SaveShop.banjo41Open || SaveShop.banjo51Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.mandolin":
                if (SaveShop.mandolin1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.balalaika":
                if (SaveShop.balalaika1Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.guitar7":
                if (SaveShop.guitar71Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.guitar12":
                if (SaveShop.guitar121Open || SaveShop.guitarCustomOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            // The all-chords pack is covered only by its own flag or the pro version.
            case "com.drasaren.guitartuna.chordsall":
                if (SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.chordsopen":
                if (SaveShop.openChordsOpen || SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.chordspower":
                if (SaveShop.powerChordsOpen || SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.chordsseventh":
                if (SaveShop.seventhChordsOpen || SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.chordsashape":
                if (SaveShop.aShapeChordsOpen || SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
            case "com.drasaren.guitartuna.chordseshape":
                if (SaveShop.eShapeChordsOpen || SaveShop.chordsAllOpen || SaveShop.proVersion) //Условие выключения при проп версии
                {
                    DisablePrice();
                }
                break;
        }
    } // void DisablePriceAllPlatformsAndAddDescriptionsForWP8(string name)

    /// <summary>
    /// Puts the entry into its purchased state by hiding both price containers and showing the
    /// purchased icon. It can also be called from outside Set.
    /// </summary>
    public void DisablePrice()
    {
        priceText.transform.parent.gameObject.SetActive(false);
        // Destroy removes only the ShopButton component, not its GameObject, and Unity carries it
        // out after the current frame's update. The button object stays in the scene without that
        // component.
        Destroy(button);
        purchased.SetActive(true);
        fullPrice.transform.parent.gameObject.SetActive(false);
    }
    #endregion
}
