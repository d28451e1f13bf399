namespace Lorvevia.Core.Entities.Dtos
{
    /// <summary>
    /// Used for update a language
    /// </summary>
    public class UpdateLanguageDto: IDto
    {
        /// <summary>
        /// Language name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Language code
        /// </summary>
        public string Code { get; set; }


    } 
}
