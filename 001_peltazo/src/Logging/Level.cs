namespace Peltazo.Logging
{
	using System;

	/*
	 *	로그 레벨 
	 *  생성자가 private라 new 불가, 인스턴스를 만들 수 없음
	 *  따라서 OFF, ERROR, WARN, INFO, DEBUG 및 TRACE 변수만 바로 쓸 수 있음
	 *
	 *  인스턴스 간 비교가 필요할때는 Equals 메소드를 사용, != 나 == 로 비교하면 안됨 
	 */
	
	public class Level {
		private readonly string name;
		private readonly int level;

		private Level(string name, int level) {
			this.name = name;
			this.level = level;
		}

		// 로그 레벨의 숫자 표시 반환
		public int GetLevel() {
			return level;
		}
		
		// 로그 레벨의 문자열 표시 반환       
		public string GetString() {
			return name;
		}
		
		// 로그 레벨 추정
		// 일치하는 게 없으면 기본값을 리턴
		public static Level ParseLevel(string str) {
			if (str == null) {
				return FALLBACK_LEVEL;
			}
			str = str.Trim().ToUpperInvariant();
			if (TRACE.GetString().Equals(str)) {
				return TRACE;
			}
			if (DEBUG.GetString().Equals(str)) {
				return DEBUG;
			}
			if (INFO.GetString().Equals(str)) {
				return INFO;
			}
			if (WARN.GetString().Equals(str)) {
				return WARN;
			}
			if (ERROR.GetString().Equals(str)) {
				return ERROR;
			}
			if (OFF.GetString().Equals(str)) {
				return OFF;
			}
			return FALLBACK_LEVEL;
		}

		// 트레이스
		public static readonly Level TRACE = new Level("TRACE", 5);
		
		// 디버그
		public static readonly Level DEBUG = new Level("DEBUG", 4);
		
		// 인포
		public static readonly Level INFO = new Level("INFO", 3);
		
		// 와룬
		public static readonly Level WARN = new Level("WARN", 2);
		
		// 에러
		public static readonly Level ERROR = new Level("ERROR", 1);

		// 로그 레벨 끔
		public static readonly Level OFF = new Level("OFF", 0);

		// 기본값
		private static readonly Level FALLBACK_LEVEL = ERROR;
	}
}
