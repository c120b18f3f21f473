/*
 * Plain player record. Its hash code comes from Guid alone, so players with equal Guids share a
 * hash.
 */
namespace JalroTo.Dto {
    using System;

	public class PlayerDto {
		public Guid Guid;
		public string Name;
        public PlayerPlatform Platform;
		public bool IsLatestVersion;
		public int RatingPosition;
		public float Rating;
		public int Races;
		public int Wins;

		public override int GetHashCode()
		{
			return this.Guid.GetHashCode();
		}
	}
}
