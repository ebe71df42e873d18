// Bits of UserDynamic.salePurchased, as PremiumPackagePopup reads them (beginner 1, expert 2).
public enum SalePurchased { KingdomsStarterPack = 1, KingdomsStarterPack_Normal = 2 }
